/*
 * Registers AutoMapper's process-wide mappings from incoming REST and model types onto data-entity
 * types. init must run before any Mapper.Map call for these pairs, because the maps live in
 * AutoMapper's static configuration rather than in this class. Many maps copy members by matching
 * names, then run an AfterMap callback. That callback converts CreatedOn and ModifiedOn to local
 * time and copies id properties whose names differ. These callbacks unwrap nullable values with
 * .Value, so a null timestamp or id makes that mapping throw.
 */
using AutoMapper;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.RestAPI.RestModels;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTARO.RestAPI.Automapper
{
    /// <summary>
    /// Has no fields, and every call writes into AutoMapper's static Mapper.
    /// </summary>
    public static class CustomAutoMapper
    {
        /// <summary>
        /// Without this call, Mapper.Map fails for these pairs because no type map exists for them.
        /// </summary>
        public static void init()
        {
            // Convention pairs only same-named members, so the entity key PK is pointed at RouteID
            // explicitly.
            Mapper.CreateMap<Model.ModelExt.Route, DataEntities.Route>()
                   .ForMember(dest => dest.PK, opt => opt.MapFrom(src => src.RouteID));

            Mapper.CreateMap<TordeLio.OBTARO.Model.ModelExt.Stop, TordeLio.OBTARO.DataEntities.Stop>()
                   .ForMember(dest => dest.StopID, opt => opt.MapFrom(src => src.StopID));

            Mapper.CreateMap<Model.ModelExt.StopObject, DataEntities.StopObject>()
                   .ForMember(dest => dest.StopObjectID, opt => opt.MapFrom(src => src.StopObjectID));

            Mapper.CreateMap<Model.ModelExt.StopObjectEvent, DataEntities.StopObjectEvent>()
                   .ForMember(dest => dest.EventID, opt => opt.MapFrom(src => src.EventID));

            // Copies matching members from one entity type to the other, then sets StopID again
            // from the source so Tank always carries the source's StopID.
            Mapper.CreateMap<DataEntities.StopObject, DataEntities.Tank>()
                .AfterMap((source, destination) =>
                {
                    destination.StopID = source.StopID;
                });
            // AfterMap runs after the name-matched copy, so its assignments replace whatever
            // convention put in these fields.
            Mapper.CreateMap<RestModels.WellReading, DataEntities.WellReading>()
                .AfterMap((source, destination) =>
                {
                    // Converts the stored instant to the server's local time; for example, 12:00
                    // UTC becomes 07:00 on a host at UTC-5. A null CreatedOn throws at .Value and
                    // the map fails.
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    // ModifiedOn gets the same conversion and the same null rule.
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });
            Mapper.CreateMap<RestModels.WellTestReading, DataEntities.WellTest>()
                .AfterMap((source, destination) =>
                {
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.DownTimeEvent, DataEntities.DownTimeEvent>()
                .AfterMap((source, destination) =>
                {
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });
            Mapper.CreateMap<RestModels.SinglePhaseOilTankReading, DataEntities.SinglePhaseOilTankReading>()
                .AfterMap((source, destination) =>
                {
                    // The source calls its id SinglePhaseTankID, so it is copied to TankID by
                    // hand; a null id throws here, before either timestamp is set.
                    destination.TankID = source.SinglePhaseTankID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.SinglePhaseWaterTankReading, DataEntities.SinglePhaseWaterTankReading>()
                .AfterMap((source, destination) =>
                {
                    destination.TankID = source.SinglePhaseTankID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.DualPhaseOilWaterTankReading, DataEntities.DualPhaseOilWaterTankReading>()
                .AfterMap((source, destination) =>
                {
                    // Same pattern, with DualPhaseTankID as the source of TankID.
                    destination.TankID = source.DualPhaseTankID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.TankRunTicket, DataEntities.TankRunTicket>()
                .AfterMap((source, destination) =>
                {
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.EquipmentReading, DataEntities.EquipmentReading>()
                .AfterMap((source, destination) =>
                {
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.DigitalMeterGASReading, DataEntities.DigitalMeterGasReading>()
                .AfterMap((source, destination) =>
                {
                    // DigitalMeterID is unwrapped with .Value, so the source must supply it or the
                    // map throws.
                    destination.DigitalMeterID = source.DigitalMeterID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.DigitalMeterOilWaterReading, DataEntities.DigitalMeterOilWaterReading>()
                .AfterMap((source, destination) =>
                {
                    destination.DigitalMeterID = source.DigitalMeterID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.LACTMeterReading, DataEntities.LactMeterReading>()
                .AfterMap((source, destination) =>
                {
                    // LACTMeterID feeds MeterID, and because the names differ, convention alone
                    // would not copy it.
                    destination.MeterID = source.LACTMeterID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<TordeLio.OBTARO.RestAPI.RestModels.MeterLactTicket, DataEntities.MeterLactTicket>()
                .AfterMap((source, destination) =>
                {
                    // MeterID matches by name, yet it is nullable on the source, so it is
                    // unwrapped here with .Value.
                    destination.MeterID = source.MeterID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.OdometerMeterReading, DataEntities.OdoMeterReading>()
                .AfterMap((source, destination) =>
                {
                    // OdometerMeterID feeds MeterID, following the LACT reading map.
                    destination.MeterID = source.OdometerMeterID.Value;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            Mapper.CreateMap<RestModels.CustomReading, DataEntities.CustomReading>()
                .AfterMap((source, destination) =>
                {
                    // ObjectID and ID do not match StopObjectID and ReadingID, so both are copied
                    // explicitly; ID is assigned as is, with no .Value unwrap.
                    destination.StopObjectID = source.ObjectID.Value;
                    destination.ReadingID = source.ID;
                    destination.CreatedOn = source.CreatedOn.Value.ToLocalTime();
                    destination.ModifiedOn = source.ModifiedOn.Value.ToLocalTime();
                });

            // This map and the five below have no ForMember or AfterMap, so only same-named,
            // compatible members are copied and nothing is converted to local time.
            Mapper.CreateMap<RestModels.ReadingDecimal, DataEntities.DecimalReading>();

            Mapper.CreateMap<RestModels.ReadingInteger, DataEntities.IntegerReading>();

            Mapper.CreateMap<RestModels.ReadingDatetime, DataEntities.DateReading>();

            Mapper.CreateMap<RestModels.ReadingString, DataEntities.StringReading>();

            Mapper.CreateMap<RestModels.ReadingText, DataEntities.TextReading>();

            Mapper.CreateMap<RestModels.ReadingBit, DataEntities.BitReading>();
        }
    }
}
