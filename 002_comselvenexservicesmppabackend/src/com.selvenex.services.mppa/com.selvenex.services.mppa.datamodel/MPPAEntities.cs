namespace com.selvenex.services.mppa.datamodel
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class MPPAEntities : DbContext
    {
        public MPPAEntities()
            : base("name=MPPAEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<ArticleStationMapping> ArticleStationMappings { get; set; }
        public virtual DbSet<AspNetRole> AspNetRoles { get; set; }
        public virtual DbSet<AspNetUserClaim> AspNetUserClaims { get; set; }
        public virtual DbSet<AspNetUserLogin> AspNetUserLogins { get; set; }
        public virtual DbSet<AspNetUser> AspNetUsers { get; set; }
        public virtual DbSet<AspNetUsers_Cards> AspNetUsers_Cards { get; set; }
        public virtual DbSet<CardAlia> CardAlias { get; set; }
        public virtual DbSet<CardImportHistory> CardImportHistories { get; set; }
        public virtual DbSet<CardLayout> CardLayouts { get; set; }
        public virtual DbSet<CardLayoutSetting> CardLayoutSettings { get; set; }
        public virtual DbSet<Card> Cards { get; set; }
        public virtual DbSet<CardSystemType> CardSystemTypes { get; set; }
        public virtual DbSet<CardType> CardTypes { get; set; }
        public virtual DbSet<ChargePointConnector> ChargePointConnectors { get; set; }
        public virtual DbSet<ChargingFacility> ChargingFacilities { get; set; }
        public virtual DbSet<ChargingPoint> ChargingPoints { get; set; }
        public virtual DbSet<ChargingPointChargingFacility> ChargingPointChargingFacilities { get; set; }
        public virtual DbSet<ClientSecret> ClientSecrets { get; set; }
        public virtual DbSet<Connector> Connectors { get; set; }
        public virtual DbSet<ContactUsEmail> ContactUsEmails { get; set; }
        public virtual DbSet<Country> Countries { get; set; }
        public virtual DbSet<Currency> Currencies { get; set; }
        public virtual DbSet<Device> Devices { get; set; }
        public virtual DbSet<ExceptionalClosing> ExceptionalClosings { get; set; }
        public virtual DbSet<ExceptionalClosingOperatingTime> ExceptionalClosingOperatingTimes { get; set; }
        public virtual DbSet<ExceptionalOpening> ExceptionalOpenings { get; set; }
        public virtual DbSet<ExceptionalOpeningOperatingTime> ExceptionalOpeningOperatingTimes { get; set; }
        public virtual DbSet<FavoriteStation> FavoriteStations { get; set; }
        public virtual DbSet<Function> Functions { get; set; }
        public virtual DbSet<GroupCodeMapping> GroupCodeMappings { get; set; }
        public virtual DbSet<Host> Hosts { get; set; }
        public virtual DbSet<HuthPump> HuthPumps { get; set; }
        public virtual DbSet<IMEI> IMEIs { get; set; }
        public virtual DbSet<Language> Languages { get; set; }
        public virtual DbSet<Mandator> Mandators { get; set; }
        public virtual DbSet<MandatorFunction> MandatorFunctions { get; set; }
        public virtual DbSet<MandatorProductLink> MandatorProductLinks { get; set; }
        public virtual DbSet<Module> Modules { get; set; }
        public virtual DbSet<ModulePermission> ModulePermissions { get; set; }
        public virtual DbSet<Notification> Notifications { get; set; }
        public virtual DbSet<OCHPCdrInfo> OCHPCdrInfoes { get; set; }
        public virtual DbSet<OCHPCdrPeriod> OCHPCdrPeriods { get; set; }
        public virtual DbSet<OCHPEndpoint> OCHPEndpoints { get; set; }
        public virtual DbSet<OperatingTime> OperatingTimes { get; set; }
        public virtual DbSet<PaymentTransaction> PaymentTransactions { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<ProductPumpLink> ProductPumpLinks { get; set; }
        public virtual DbSet<ProductsHost> ProductsHosts { get; set; }
        public virtual DbSet<Pump> Pumps { get; set; }
        public virtual DbSet<Receipt> Receipts { get; set; }
        public virtual DbSet<RefreshAuthorization> RefreshAuthorizations { get; set; }
        public virtual DbSet<RegularHour> RegularHours { get; set; }
        public virtual DbSet<RegularHoursOperatingTime> RegularHoursOperatingTimes { get; set; }
        public virtual DbSet<RolePermission> RolePermissions { get; set; }
        public virtual DbSet<ServiceStationMapping> ServiceStationMappings { get; set; }
        public virtual DbSet<Session> Sessions { get; set; }
        public virtual DbSet<SettingsForAdmin> SettingsForAdmins { get; set; }
        public virtual DbSet<Station> Stations { get; set; }
        public virtual DbSet<sysdiagram> sysdiagrams { get; set; }
        public virtual DbSet<Terminal> Terminals { get; set; }
        public virtual DbSet<ThirdParty> ThirdParties { get; set; }
        public virtual DbSet<Transaction> Transactions { get; set; }
        public virtual DbSet<TransactionActiveStatu> TransactionActiveStatus { get; set; }
        public virtual DbSet<TransactionCompletedStatu> TransactionCompletedStatus { get; set; }
        public virtual DbSet<TransactionNotFinalizedStatu> TransactionNotFinalizedStatus { get; set; }
        public virtual DbSet<TWINTSession> TWINTSessions { get; set; }
        public virtual DbSet<UniquePrice> UniquePrices { get; set; }
        public virtual DbSet<ValidityDatePrice> ValidityDatePrices { get; set; }
        public virtual DbSet<VehicleProductMapping> VehicleProductMappings { get; set; }
        public virtual DbSet<VIN> VINs { get; set; }
        public virtual DbSet<ElectricalTransactionsView> ElectricalTransactionsViews { get; set; }
        public virtual DbSet<MixedTransactionsView> MixedTransactionsViews { get; set; }
        public virtual DbSet<TransactionView> TransactionViews { get; set; }
    }
}
