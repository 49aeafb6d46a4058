/*
 * Picks the concrete reading model to build for a JSON object, based only on the ReadingObjectType
 * given when the converter is constructed and never on the JSON content. It derives from
 * JsonCreationConverter<ReadingType> and overrides its Create hook, which receives a
 * Newtonsoft.Json JObject. Each branch returns a fresh, empty instance. Several enum members alias
 * the same model, so differently named type codes end up in one class, and any member without a
 * case yields null.
 */
using Newtonsoft.Json.Linq;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.RestAPI.RestModels;

namespace TordeLio.OBTARO.RestAPI.Json
{
    public class JsonSpecsConvertor : JsonCreationConverter<ReadingType>
    {
        /// <summary>
        /// Holds the type code that drives Create. It is public and settable, so changing it after
        /// construction changes the model built on the next call; a converter serves one reading
        /// kind at a time.
        /// </summary>
        public ReadingObjectType ReadingType { get; set; }

        /// <summary>
        /// Stores the type code without checking it, so a value with no case shows up only later,
        /// as a null from Create.
        /// </summary>
        public JsonSpecsConvertor(ReadingObjectType readingObjectType)
        {
            ReadingType = readingObjectType;
        }

        /// <summary>
        /// Both parameters are ignored and the switch reads only ReadingType. For example, a
        /// converter built with ReadingObjectType.WellTestReading returns a new WellTestReading for
        /// every object, whatever its JSON fields say.
        /// </summary>
        protected override ReadingType Create(System.Type objectType, JObject jsonObject)
        {
            switch (ReadingType)
            {
                // Stacked case labels share one return, so WellReading and LWellReading both
                // produce a WellReading.
                case ReadingObjectType.WellReading:
                case ReadingObjectType.LWellReading:
                    return new WellReading();
                case ReadingObjectType.WellTestReading:
                case ReadingObjectType.LWellTestReading:
                    return new WellTestReading();
                case ReadingObjectType.DownTimeEvent:
                case ReadingObjectType.LDowntimeEvent:
                    return new DownTimeEvent();
                case ReadingObjectType.SinglePhaseOilTankReading:
                case ReadingObjectType.LSinglePhaseOilTankReading:
                    return new SinglePhaseOilTankReading();
                case ReadingObjectType.SinglePhaseWaterTankReading:
                    return new SinglePhaseWaterTankReading();
                case ReadingObjectType.DualPhaseOilWaterTankReading:
                    return new DualPhaseOilWaterTankReading();
                case ReadingObjectType.EquipmentReading:
                    return new EquipmentReading();
                case ReadingObjectType.TankRunTicket:
                case ReadingObjectType.LTankRunTicket:
                    return new TankRunTicket();
                case ReadingObjectType.DigitalMeterGasReading:
                case ReadingObjectType.DigitalMeterGASReading:
                    return new DigitalMeterGASReading();
                case ReadingObjectType.DigitalMeterOilWaterReading:
                case ReadingObjectType.LDigitalMeterOilWaterReading:
                    return new DigitalMeterOilWaterReading();
                // LACT codes split here: the three ticket codes build MeterLactTicket, while
                // LACTMeterReading and LLACTMeterReading below build LACTMeterReading.
                case ReadingObjectType.LACTMeterTicket:
                case ReadingObjectType.LMeterLACTTicket:
                case ReadingObjectType.MeterLactTicket:
                    return new MeterLactTicket();
                case ReadingObjectType.OdometerMeterReading:
                case ReadingObjectType.LOdometerMeterReading:
                    return new OdometerMeterReading();
                case ReadingObjectType.LACTMeterReading:
                case ReadingObjectType.LLACTMeterReading:
                    return new LACTMeterReading();
                case ReadingObjectType.DecimalReading:
                case ReadingObjectType.ReadingDecimal:
                case ReadingObjectType.LDecimalReading:
                    return new ReadingDecimal();
                case ReadingObjectType.StringReading:
                case ReadingObjectType.ReadingString:
                case ReadingObjectType.LStringReading:
                    return new ReadingString();
                case ReadingObjectType.TextReading:
                case ReadingObjectType.ReadingText:
                case ReadingObjectType.LTextReading:
                    return new ReadingText();
                case ReadingObjectType.IntegerReading:
                case ReadingObjectType.ReadingInteger:
                case ReadingObjectType.LIntegerReading:
                    return new ReadingInteger();
                case ReadingObjectType.DateTimeReading:
                case ReadingObjectType.ReadingDatetime:
                case ReadingObjectType.LDateReading:
                    return new ReadingDatetime();
                case ReadingObjectType.BitReading:
                case ReadingObjectType.ReadingBit:
                case ReadingObjectType.LBitReading:
                    return new ReadingBit();
                case ReadingObjectType.CustomReading:
                case ReadingObjectType.LOCustomEntity:
                    return new CustomReading();
                // Any member without a case returns null instead of throwing, so whatever consumes
                // the result has to cope with a null model.
                default:
                    return null;
            }
        }

    }
}
