/*
 * Entity Framework 6 context that maps the database tables and views to the entity classes of this
 * namespace and exposes one DbSet per entity for queries and saves. OnModelCreating adds the keys
 * and foreign keys that EF's naming conventions cannot infer. EF builds the model from it once per
 * context type, and every instance shares that model. Other links, such as Pump.Terminal through
 * TerminalGuid, come from the convention that joins a navigation name with the principal's key
 * name.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    
    public partial class MPPAEntities : DbContext
    {
        /// <summary>
        /// The name= form makes EF require a connectionStrings entry called MPPAEntities and throw
        /// if it is absent, rather than inventing a database from the context name.
        /// </summary>
        public MPPAEntities()
            : base("name=MPPAEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The mapping of the database-first model (its .edmx is missing): only what EF's conventions do not find.
            Database.SetInitializer<MPPAEntities>(null);
            // That convention takes a dependent property named like the principal's key as the
            // foreign key. With many keys named Guid, it would pick a dependent's own Guid, such
            // as ProductPumpLink.Guid for Product. The navigation-name convention stays and still
            // pairs ProductPumpLink.Product with ProductGuid.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PrimaryKeyNameForeignKeyDiscoveryConvention>();
            // EF's own key convention knows only Id and the type name plus Id, so without this
            // rule an entity keyed by its Guid property has no key and model validation throws.
            // The name test is case-sensitive, so a property called GUID is not caught.
            modelBuilder.Properties<System.Guid>().Where(p => p.Name == "Guid").Configure(p => p.IsKey());
            // This is a three-column key, so two logins with the same provider, provider key and
            // user are one entity to EF.
            modelBuilder.Entity<AspNetUserLogin>().HasKey(l => new { l.LoginProvider, l.ProviderKey, l.UserId });
            // Rows are identified by StationGuid alone, so a tracking query that returns two rows
            // with the same StationGuid hands back one object for both.
            modelBuilder.Entity<StationView>().HasKey(v => v.StationGuid);
            // diagram_id fits neither Id nor sysdiagramId, and the class has no Guid property, so
            // the key has to be named here.
            modelBuilder.Entity<sysdiagram>().HasKey(d => d.diagram_id);
            // The join table has no class. Adding or removing a role in a user's AspNetRoles and
            // then saving inserts or deletes an AspNetUserRoles row holding UserId and RoleId.
            modelBuilder.Entity<AspNetUser>().HasMany(u => u.AspNetRoles).WithMany(r => r.AspNetUsers)
                .Map(m => m.ToTable("AspNetUserRoles").MapLeftKey("UserId").MapRightKey("RoleId"));
            // Optional links leave the foreign key nullable, so these rows may exist without a
            // user. UserId does not begin with the navigation name AspNetUser, so no convention
            // pairs them. Naming the inverse collection in WithMany keeps both ends as one
            // relationship instead of two.
            modelBuilder.Entity<AspNetUserClaim>().HasOptional(x => x.AspNetUser).WithMany(u => u.AspNetUserClaims).HasForeignKey(x => x.UserId);
            // This link is required, so a login cannot be saved without a user. EF's cascade
            // convention for required links also deletes a user's tracked logins along with the
            // user.
            modelBuilder.Entity<AspNetUserLogin>().HasRequired(x => x.AspNetUser).WithMany(u => u.AspNetUserLogins).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<AspNetUsers_Cards>().HasOptional(x => x.AspNetUser).WithMany(u => u.AspNetUsers_Cards).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<FavoriteStation>().HasOptional(x => x.AspNetUser).WithMany(u => u.FavoriteStations).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<PaymentTransaction>().HasOptional(x => x.AspNetUser).WithMany(u => u.PaymentTransactions).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<Session>().HasOptional(x => x.AspNetUser).WithMany(u => u.Sessions).HasForeignKey(x => x.UserGuid);
            modelBuilder.Entity<Transaction>().HasOptional(x => x.AspNetUser).WithMany(u => u.Transactions).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<TransactionActiveStatu>().HasOptional(x => x.AspNetUser).WithMany(u => u.TransactionActiveStatus).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<TransactionCompletedStatu>().HasOptional(x => x.AspNetUser).WithMany(u => u.TransactionCompletedStatus).HasForeignKey(x => x.UserId);
            modelBuilder.Entity<TransactionNotFinalizedStatu>().HasOptional(x => x.AspNetUser).WithMany(u => u.TransactionNotFinalizedStatus).HasForeignKey(x => x.UserId);
            // EF needs a foreign key to have the same type as the principal key, so the string
            // RoleGuid must stay the same type as AspNetRole's key.
            modelBuilder.Entity<RolePermission>().HasOptional(x => x.AspNetRole).WithMany(r => r.RolePermissions).HasForeignKey(x => x.RoleGuid);
            modelBuilder.Entity<Card>().HasOptional(x => x.CardSystemType).WithMany(t => t.Cards).HasForeignKey(x => x.CardSystemTypesID);
            modelBuilder.Entity<CardLayout>().HasRequired(x => x.CardType).WithMany(t => t.CardLayouts).HasForeignKey(x => x.CardTypesGuid);
            modelBuilder.Entity<CardLayoutSetting>().HasOptional(x => x.CardLayout).WithMany(l => l.CardLayoutSettings).HasForeignKey(x => x.CardLayoutsGuid);
            // ChargePointGuid and ConnectorsGuid are not the navigation names followed by a key
            // name, so each side of this charging-point-to-connector link is stated here.
            modelBuilder.Entity<ChargePointConnector>().HasOptional(x => x.ChargingPoint).WithMany(c => c.ChargePointConnectors).HasForeignKey(x => x.ChargePointGuid);
            modelBuilder.Entity<ChargePointConnector>().HasOptional(x => x.Connector).WithMany(c => c.ChargePointConnectors).HasForeignKey(x => x.ConnectorsGuid);
            // OperatingTime's key is Guid, so the convention would look for OperatingTimeGuid.
            // OpeningTimesGuid here, and OperatingTimesGuid in the link tables below, miss that
            // name and must be mapped explicitly.
            modelBuilder.Entity<ChargingPoint>().HasOptional(x => x.OperatingTime).WithMany(o => o.ChargingPoints).HasForeignKey(x => x.OpeningTimesGuid);
            modelBuilder.Entity<ChargingPointChargingFacility>().HasOptional(x => x.ChargingFacility).WithMany(c => c.ChargingPointChargingFacilities).HasForeignKey(x => x.ChargingFacilitiesGuid);
            modelBuilder.Entity<ExceptionalClosingOperatingTime>().HasOptional(x => x.OperatingTime).WithMany(o => o.ExceptionalClosingOperatingTimes).HasForeignKey(x => x.OperatingTimesGuid);
            modelBuilder.Entity<ExceptionalOpeningOperatingTime>().HasOptional(x => x.OperatingTime).WithMany(o => o.ExceptionalOpeningOperatingTimes).HasForeignKey(x => x.OperatingTimesGuid);
            modelBuilder.Entity<RegularHoursOperatingTime>().HasOptional(x => x.OperatingTime).WithMany(o => o.RegularHoursOperatingTimes).HasForeignKey(x => x.OperatingTimesGuid);
            // RegularHour's key is Guid, so the convention wants RegularHourGuid, not
            // RegularHoursGuid.
            modelBuilder.Entity<RegularHoursOperatingTime>().HasOptional(x => x.RegularHour).WithMany(r => r.RegularHoursOperatingTimes).HasForeignKey(x => x.RegularHoursGuid);
        }
    
        /// <summary>
        /// The DbContext constructor assigns these settable properties, so none is null on a new
        /// context. Table names come from EF's pluralizing convention applied to the class name,
        /// such as Station to Stations.
        /// </summary>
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
        public virtual DbSet<WEATPaymentSettlement> WEATPaymentSettlements { get; set; }
        public virtual DbSet<TWINTConfirmOrder> TWINTConfirmOrders { get; set; }
        public virtual DbSet<StationView> StationViews { get; set; }
        public virtual DbSet<StationViewApp> StationViewApps { get; set; }
    }
}
