/*
 * Gathers one repository per entity over a single MPPAEntities context, so all repositories track
 * changes in the same context and one Save commits them together. Callers create it with a
 * context, read or stage entities through the repository properties, then call Save; nothing
 * reaches the database before that. Users go through UserRepository so that lookups by Guid use
 * the string key.
 */
namespace com.selvenex.services.mppa.datamodel.UnitOfWork
{
    public class UnitOfWork
    {
        /// <summary>
        /// Used only to commit changes; the repositories receive the same instance in the
        /// constructor.
        /// </summary>
        private readonly MPPAEntities _context;

        public UserRepository UserRepository { get; }
        /// <summary>
        /// Each repository property is set once in the constructor and has only a getter, so the
        /// set of repositories is fixed for the object's life.
        /// </summary>
        public Repository<Mandator> MandatorRepository { get; }
        public Repository<CardLayout> CardLayoutRepository { get; }
        public Repository<CardLayoutSetting> CardLayoutSettingRepository { get; }
        public Repository<CardType> CardTypeRepository { get; }
        public Repository<CardSystemType> CardSystemTypeRepository { get; }
        public Repository<AspNetRole> AspNetRoleRepository { get; }
        public Repository<RolePermission> RolePermissionRepository { get; }
        public Repository<ModulePermission> ModulePermissionRepository { get; }
        public Repository<Terminal> TerminalRepository { get; }
        public Repository<Station> StationRepository { get; }
        public Repository<SettingsForAdmin> SettingsRepository { get; }
        public Repository<ArticleStationMapping> ArticleStationMappingRepository { get; }
        public Repository<ServiceStationMapping> ServiceStationMappingRepository { get; }
        public Repository<CardAlia> CardAliasRepository { get; }
        public Repository<Card> CardRepository { get; }
        /// <summary>
        /// Named without the Repository suffix, unlike the other properties; it serves
        /// TransactionActiveStatu rows.
        /// </summary>
        public Repository<TransactionActiveStatu> ActiveTransactionStatus { get; }
        public Repository<Transaction> TransactionRepository { get; }
        public Repository<Product> ProductRepository { get; }
        public Repository<ProductPumpLink> ProductPumpRepository { get; }
        public Repository<Pump> PumpRepository { get; }
        public Repository<PaymentTransaction> PaymentTransactionRepository { get; }
        public Repository<Session> SessionsRepository { get; }
        public Repository<Country> CountryRepository { get; }
        public Repository<Host> HostRepository { get; }
        public Repository<CardImportHistory> CardImportHistoryRepository { get; }
        public Repository<Function> FunctionRepository { get; }
        public Repository<MandatorFunction> MandatorFunctionRepository { get; }
        public Repository<UniquePrice> UniquePriceRepository { get; }
        public Repository<ValidityDatePrice> ValidityDatePriceRepository { get; }

        /// <summary>
        /// The class neither creates nor disposes the context, so its lifetime stays with the
        /// caller.
        /// </summary>
        public UnitOfWork(MPPAEntities context)
        {
            _context = context;
            // Uses UserRepository instead of the generic type because its Find converts the Guid
            // to the string key.
            UserRepository = new UserRepository(context);
            MandatorRepository = new Repository<Mandator>(context);
            CardLayoutRepository = new Repository<CardLayout>(context);
            CardLayoutSettingRepository = new Repository<CardLayoutSetting>(context);
            CardTypeRepository = new Repository<CardType>(context);
            CardSystemTypeRepository = new Repository<CardSystemType>(context);
            AspNetRoleRepository = new Repository<AspNetRole>(context);
            RolePermissionRepository = new Repository<RolePermission>(context);
            ModulePermissionRepository = new Repository<ModulePermission>(context);
            TerminalRepository = new Repository<Terminal>(context);
            StationRepository = new Repository<Station>(context);
            SettingsRepository = new Repository<SettingsForAdmin>(context);
            ArticleStationMappingRepository = new Repository<ArticleStationMapping>(context);
            ServiceStationMappingRepository = new Repository<ServiceStationMapping>(context);
            CardAliasRepository = new Repository<CardAlia>(context);
            CardRepository = new Repository<Card>(context);
            ActiveTransactionStatus = new Repository<TransactionActiveStatu>(context);
            TransactionRepository = new Repository<Transaction>(context);
            ProductRepository = new Repository<Product>(context);
            ProductPumpRepository = new Repository<ProductPumpLink>(context);
            PumpRepository = new Repository<Pump>(context);
            PaymentTransactionRepository = new Repository<PaymentTransaction>(context);
            SessionsRepository = new Repository<Session>(context);
            CountryRepository = new Repository<Country>(context);
            HostRepository = new Repository<Host>(context);
            CardImportHistoryRepository = new Repository<CardImportHistory>(context);
            FunctionRepository = new Repository<Function>(context);
            MandatorFunctionRepository = new Repository<MandatorFunction>(context);
            UniquePriceRepository = new Repository<UniquePrice>(context);
            ValidityDatePriceRepository = new Repository<ValidityDatePrice>(context);
        }

        /// <summary>
        /// Commits every add, delete and change tracked by the shared context in one SaveChanges
        /// call, which Entity Framework runs as one database transaction; without it, repository
        /// Add and Delete calls have no effect on the database.
        /// </summary>
        public void Save()
        {
            _context.SaveChanges();
        }
    }
}
