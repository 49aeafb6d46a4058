/*
 * Entity Framework context for the data model. It opens the connection named mainEntities in the
 * application config and exposes one DbSet per entity type, including the ticket and reading
 * records above. OnModelCreating throws, so the model must come from mapping metadata instead of
 * being inferred from the classes. Queries run through the DbSet properties, and tracked changes
 * are written by SaveChanges, inherited from DbContext.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace TordeLio.OBTARO.DataEntities
{
    using System;
    
    /// <summary>
    /// DbContext is disposable and not thread-safe; each instance tracks the entities it loads
    /// until disposed.
    /// </summary>
    public class mainEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework require a connection string with that name in
        /// config; if it is missing, first use fails instead of falling back to a database chosen
        /// by convention.
        /// </summary>
        public mainEntities()
            : base("name=mainEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when it builds a Code First model, which happens if
            // the connection string lacks model metadata. Throwing stops the classes from being
            // mapped by convention.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext assigns every public DbSet property that has a setter when it is constructed,
        /// so none needs initializing here.
        /// </summary>
        public DbSet<AttributeInfo> AttributeInfo { get; set; }
        public DbSet<OrificeCorrectionFactor> OrificeCorrectionFactor { get; set; }
        public DbSet<BitReading> BitReading { get; set; }
        public DbSet<CallLog> CallLog { get; set; }
        public DbSet<Lookup> Lookup { get; set; }
        public DbSet<CustomReading> CustomReading { get; set; }
        public DbSet<DateReading> DateReading { get; set; }
        public DbSet<DecimalReading> DecimalReading { get; set; }
        public DbSet<DeliveryConfiguration> DeliveryConfiguration { get; set; }
        public DbSet<DensityCorrectionFactor> DensityCorrectionFactor { get; set; }
        public DbSet<DigitalMeterGasReading> DigitalMeterGasReading { get; set; }
        public DbSet<DigitalMeterOilWaterReading> DigitalMeterOilWaterReading { get; set; }
        public DbSet<DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReading { get; set; }
        public DbSet<Equipment> Equipment { get; set; }
        public DbSet<EquipmentReading> EquipmentReading { get; set; }
        public DbSet<ErrorReading> ErrorReading { get; set; }
        public DbSet<GpsLocationData> GpsLocationData { get; set; }
        public DbSet<IntegerReading> IntegerReading { get; set; }
        public DbSet<LactMeterReading> LactMeterReading { get; set; }
        public DbSet<LoginInfo> LoginInfo { get; set; }
        public DbSet<MetaData> MetaData { get; set; }
        public DbSet<MetaDataList> MetaDataList { get; set; }
        public DbSet<Meter> Meter { get; set; }
        /// <summary>
        /// The JsonIgnore attributes on these entity classes affect only Newtonsoft.Json, not what
        /// Entity Framework reads or writes.
        /// </summary>
        public DbSet<MeterLactTicket> MeterLactTicket { get; set; }
        public DbSet<NotificationData> NotificationData { get; set; }
        public DbSet<ObjectImagePointer> ObjectImagePointer { get; set; }
        public DbSet<ObjectType> ObjectType { get; set; }
        public DbSet<OdoMeterReading> OdoMeterReading { get; set; }
        public DbSet<OrficeHRCoefficientMeterReading> OrficeHRCoefficientMeterReading { get; set; }
        public DbSet<OrficeMeterReading> OrficeMeterReading { get; set; }
        public DbSet<PrimaryKey> PrimaryKey { get; set; }
        public DbSet<ReadingType> ReadingType { get; set; }
        public DbSet<Route> Route { get; set; }
        public DbSet<SinglePhaseOilTankReading> SinglePhaseOilTankReading { get; set; }
        public DbSet<SinglePhaseWaterTankReading> SinglePhaseWaterTankReading { get; set; }
        public DbSet<Stop> Stop { get; set; }
        public DbSet<StopObject> StopObject { get; set; }
        public DbSet<StopObjectEvent> StopObjectEvent { get; set; }
        public DbSet<StopTotalAttributeInfo> StopTotalAttributeInfo { get; set; }
        public DbSet<StopTotalInfo> StopTotalInfo { get; set; }
        public DbSet<StopTotalValue> StopTotalValue { get; set; }
        public DbSet<StringReading> StringReading { get; set; }
        public DbSet<Tank> Tank { get; set; }
        public DbSet<TankRunTicket> TankRunTicket { get; set; }
        public DbSet<TankStrapping> TankStrapping { get; set; }
        public DbSet<Teams> Teams { get; set; }
        public DbSet<TextReading> TextReading { get; set; }
        public DbSet<TicketImagePointer> TicketImagePointer { get; set; }
        public DbSet<TicketPurchaser> TicketPurchaser { get; set; }
        public DbSet<TicketTransporter> TicketTransporter { get; set; }
        public DbSet<UserInfo> UserInfo { get; set; }
        public DbSet<Version> Version { get; set; }
        public DbSet<VolumeCorrectionFactor> VolumeCorrectionFactor { get; set; }
        public DbSet<Well> Well { get; set; }
        public DbSet<WellTest> WellTest { get; set; }
        /// <summary>
        /// These last three property names are plural while their types are singular, so queries
        /// must use context.WellReadings, context.UserNotifications and context.DownTimeEvents.
        /// </summary>
        public DbSet<WellReading> WellReadings { get; set; }
        public DbSet<UserNotification> UserNotifications { get; set; }
        public DbSet<DownTimeEvent> DownTimeEvents { get; set; }
    }
}
