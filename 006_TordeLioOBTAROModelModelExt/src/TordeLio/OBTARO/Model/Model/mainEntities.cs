/*
 * Defines the Entity Framework (System.Data.Entity) context over a local SQLite database file
 * found under the folder of the assembly that holds this class. Each instance builds its own
 * Devart SQLite connection from the shared static folder path, turns off lazy loading, and exposes
 * one DbSet per entity. The first time EF needs the model for this context type it calls
 * OnModelCreating. That method maps all 58 entity types, each keyed on its PK property and pinned
 * to a table named exactly like the class. EF caches the built model for the rest of the
 * AppDomain, so mapping edits only take effect in a new process.
 */
namespace TordeLio.OBTARO.Model.Model
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.IO;
    using System.Reflection;


    /// <summary>
    /// One instance is one unit of work with its own change tracker and connection. Like any
    /// DbContext it is not meant to be shared across threads, and it should be disposed after use
    /// so the connection it owns is released.
    /// </summary>
    public class mainEntities : DbContext
    {
        /// <summary>
        /// Computed once, when the type is first touched, from the assembly that contains this
        /// class rather than from the process's start folder. It is joined in the constructor, so
        /// with "C:\App" the data source becomes "C:\App\Database\OBTARO_Windows.sqlite". It is
        /// public and mutable: a new value only affects contexts created afterwards, and every
        /// instance reads the same value.
        /// </summary>
        public static string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location.ToString());
        /// <summary>
        /// The database is always the file Database\OBTARO_Windows.sqlite under the program folder,
        /// joined with a backslash, so the layout assumes Windows paths. Passing true lets the
        /// context own and dispose the connection it builds here.
        /// </summary>
        public mainEntities()
            : base(new Devart.Data.SQLite.SQLiteConnection() { ConnectionString = new Devart.Data.SQLite.SQLiteConnectionStringBuilder() { DataSource = directory + @"\Database\OBTARO_Windows.sqlite" }.ConnectionString }, true)
        {
            // With lazy loading off, touching a navigation property never runs a query. Related
            // rows stay null or empty unless the query asks for them with Include or an explicit
            // Load, so code that walks relations must load them up front.
            this.Configuration.LazyLoadingEnabled = false;
        }
        // Add Primary key in all the table

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // HasKey replaces EF's default key convention, which looks for a property named Id or
            // <Type>Id. Every mapped entity must therefore expose a PK property, or building the
            // model fails on first use of the context.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.AttributeInfo>().HasKey(x => x.PK);
            // ToTable fixes the table name to the class name. Without it, EF's pluralizing
            // convention would look for "AttributeInfoes" or "WellReadings" instead of the
            // singular names the SQLite file uses.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.AttributeInfo>().ToTable("AttributeInfo");
            // Each entity needs both a HasKey/ToTable pair here and a DbSet below. The order of
            // the pairs does not matter; this one comes second here but first among the DbSets.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrificeCorrectionFactor>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrificeCorrectionFactor>().ToTable("OrificeCorrectionFactor");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.BitReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.BitReading>().ToTable("BitReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.CallLog>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.CallLog>().ToTable("CallLog");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.CustomReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.CustomReading>().ToTable("CustomReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DateReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DateReading>().ToTable("DateReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DecimalReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DecimalReading>().ToTable("DecimalReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DeliveryConfiguration>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DeliveryConfiguration>().ToTable("DeliveryConfiguration");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DensityCorrectionFactor>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DensityCorrectionFactor>().ToTable("DensityCorrectionFactor");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DigitalMeterGasReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DigitalMeterGasReading>().ToTable("DigitalMeterGasReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DigitalMeterOilWaterReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DigitalMeterOilWaterReading>().ToTable("DigitalMeterOilWaterReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading>().ToTable("DualPhaseOilWaterTankReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Equipment>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Equipment>().ToTable("Equipment");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.EquipmentReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.EquipmentReading>().ToTable("EquipmentReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ErrorReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ErrorReading>().ToTable("ErrorReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.GpsLocationData>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.GpsLocationData>().ToTable("GpsLocationData");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.IntegerReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.IntegerReading>().ToTable("IntegerReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.LactMeterReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.LactMeterReading>().ToTable("LactMeterReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.LoginInfo>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.LoginInfo>().ToTable("LoginInfo");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Lookup>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Lookup>().ToTable("Lookup");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MetaData>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MetaData>().ToTable("MetaData");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MetaDataList>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MetaDataList>().ToTable("MetaDataList");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Meter>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Meter>().ToTable("Meter");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MeterLactTicket>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.MeterLactTicket>().ToTable("MeterLactTicket");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.NotificationData>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.NotificationData>().ToTable("NotificationData");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ObjectImagePointer>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ObjectImagePointer>().ToTable("ObjectImagePointer");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ObjectType>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ObjectType>().ToTable("ObjectType");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OdoMeterReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OdoMeterReading>().ToTable("OdoMeterReading");
            // The HR-coefficient orifice readings and the plain orifice readings are two separate
            // entity types with separate tables. They share no mapping, so a change to one does
            // not carry over to the other.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrficeHRCoefficientMeterReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrficeHRCoefficientMeterReading>().ToTable("OrficeHRCoefficientMeterReading");     
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrficeMeterReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.OrficeMeterReading>().ToTable("OrficeMeterReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.PrimaryKey>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.PrimaryKey>().ToTable("PrimaryKey");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ReadingType>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.ReadingType>().ToTable("ReadingType");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Route>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Route>().ToTable("Route");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading>().ToTable("SinglePhaseOilTankReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading>().ToTable("SinglePhaseWaterTankReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Stop>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Stop>().ToTable("Stop");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopObject>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopObject>().ToTable("StopObject");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopObjectEvent>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopObjectEvent>().ToTable("StopObjectEvent");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalAttributeInfo>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalAttributeInfo>().ToTable("StopTotalAttributeInfo");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalInfo>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalInfo>().ToTable("StopTotalInfo");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalValue>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StopTotalValue>().ToTable("StopTotalValue");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StringReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.StringReading>().ToTable("StringReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Tank>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Tank>().ToTable("Tank");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TankRunTicket>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TankRunTicket>().ToTable("TankRunTicket");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TankStrapping>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TankStrapping>().ToTable("TankStrapping");
            // Teams is the only type written without the DataEntities prefix. It binds through
            // ordinary lookup from this namespace outward and through the using directives above,
            // so moving either type can change which Teams is mapped.
            modelBuilder.Entity<Teams>().HasKey(x => x.PK);
            modelBuilder.Entity<Teams>().ToTable("Teams");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TextReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TextReading>().ToTable("TextReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketImagePointer>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketImagePointer>().ToTable("TicketImagePointer");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketPurchaser>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketPurchaser>().ToTable("TicketPurchaser");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketTransporter>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.TicketTransporter>().ToTable("TicketTransporter");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.UserInfo>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.UserInfo>().ToTable("UserInfo");
            // Full qualification matters here: with using System in scope, a bare Version would
            // bind to System.Version rather than to the entity.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Version>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Version>().ToTable("Version");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.VolumeCorrectionFactor>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.VolumeCorrectionFactor>().ToTable("VolumeCorrectionFactor");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Well>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.Well>().ToTable("Well");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.WellTest>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.WellTest>().ToTable("WellTest");
            // The table stays the singular "WellReading" even though its DbSet below is named
            // WellReadings. Property names never affect table names once ToTable is set.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.WellReading>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.WellReading>().ToTable("WellReading");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.UserNotification>().HasKey(x => x.PK);
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.UserNotification>().ToTable("UserNotification");
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DownTimeEvent>().HasKey(x => x.PK);
            // Last pair; every type mapped above has exactly one matching DbSet below, and each
            // table name equals its class name.
            modelBuilder.Entity<TordeLio.OBTARO.DataEntities.DownTimeEvent>().ToTable("DownTimeEvent");
        }
        /// <summary>
        /// DbContext assigns these properties itself when an instance is constructed, so they are
        /// ready without any code here. The property name is what queries use, for example
        /// context.Tank.
        /// </summary>
        public DbSet<TordeLio.OBTARO.DataEntities.OrificeCorrectionFactor> OrificeCorrectionFactor { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.AttributeInfo> AttributeInfo { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.BitReading> BitReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.CallLog> CallLog { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.CustomReading> CustomReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DateReading> DateReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DecimalReading> DecimalReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DeliveryConfiguration> DeliveryConfiguration { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DensityCorrectionFactor> DensityCorrectionFactor { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DigitalMeterGasReading> DigitalMeterGasReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DigitalMeterOilWaterReading> DigitalMeterOilWaterReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Equipment> Equipment { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.EquipmentReading> EquipmentReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.ErrorReading> ErrorReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.GpsLocationData> GpsLocationData { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.IntegerReading> IntegerReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.LactMeterReading> LactMeterReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.LoginInfo> LoginInfo { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Lookup> Lookup { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.MetaData> MetaData { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.MetaDataList> MetaDataList { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Meter> Meter { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.MeterLactTicket> MeterLactTicket { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.NotificationData> NotificationData { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.ObjectImagePointer> ObjectImagePointer { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.ObjectType> ObjectType { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.OdoMeterReading> OdoMeterReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.OrficeHRCoefficientMeterReading> OrficeHRCoefficientMeterReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.OrficeMeterReading> OrficeMeterReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.PrimaryKey> PrimaryKey { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.ReadingType> ReadingType { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Route> Route { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading> SinglePhaseOilTankReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading> SinglePhaseWaterTankReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Stop> Stop { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StopObject> StopObject { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StopObjectEvent> StopObjectEvent { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StopTotalAttributeInfo> StopTotalAttributeInfo { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StopTotalInfo> StopTotalInfo { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StopTotalValue> StopTotalValue { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.StringReading> StringReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Tank> Tank { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TankRunTicket> TankRunTicket { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TankStrapping> TankStrapping { get; set; }
        /// <summary>
        /// Uses the same unqualified Teams as the mapping above; both must resolve to the same
        /// type, or EF sees an entity with no configured key.
        /// </summary>
        public DbSet<Teams> Teams { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TextReading> TextReading { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TicketImagePointer> TicketImagePointer { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TicketPurchaser> TicketPurchaser { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.TicketTransporter> TicketTransporter { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.UserInfo> UserInfo { get; set; }
        /// <summary>
        /// The property shares its name with the entity, but the type argument is fully qualified,
        /// so it still binds to the DataEntities type and not to System.Version.
        /// </summary>
        public DbSet<TordeLio.OBTARO.DataEntities.Version> Version { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.VolumeCorrectionFactor> VolumeCorrectionFactor { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.Well> Well { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.WellTest> WellTest { get; set; }
        /// <summary>
        /// The last three properties have plural names over the singular tables mapped earlier, for
        /// example WellReadings reads from "WellReading".
        /// </summary>
        public DbSet<TordeLio.OBTARO.DataEntities.WellReading> WellReadings { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.UserNotification> UserNotifications { get; set; }
        public DbSet<TordeLio.OBTARO.DataEntities.DownTimeEvent> DownTimeEvents { get; set; }
    }
}
