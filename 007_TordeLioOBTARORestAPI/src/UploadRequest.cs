/*
 * Bundles a request context with business-logic service interfaces for wells, tanks, equipment,
 * meters and custom readings, all as settable properties. It has no logic of its own, so the code
 * that creates it must assign each service it will use. Any property left unassigned stays null.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.RestAPI
{
    public class UploadRequest
    {
        /// <summary>
        /// Every property has a public setter and there is no constructor, so a service can be
        /// swapped after creation; nothing here checks for null.
        /// </summary>
        public RequestContext ctx { set; get; }
        public IWell_WellBL wellBL { set; get; }
        public IWell_WellReadingBL wellReadingBL { set; get; }
        public IWell_WellTestReadingBL wellTestBL { set; get; }
        public IWell_DownTimeEventBL downtimeBL { set; get; }
        public ITankBL tankBL { set; get; }
        public ITank_SinglePhaseOilTankReadingBL tankSPOTBL { set; get; }
        public ITank_SinglePhaseWaterTankReadingBL tankSPWTBL { set; get; }
        public ITank_DualPhaseOilWaterTankReadingBL tankDPWTBL { set; get; }
        public ITank_RunTicketBL tankRunTicketBL { set; get; }
        public ITankStrappingManagementBL tankStrappingBL { set; get; }
        public IEquipmentBL equipmentBL { set; get; }
        public IEquipmentReadingBL equipmentReadingBL { set; get; }
        public IMeter_MeterReadingBL meterBL { set; get; }
        public IMeter_DigitalMeterGasReadingBL meterDMGRBL { set; get; }
        public IMeter_LactMeterReadingBL meterLACTBL { set; get; }
        public IMeter_OdoMeterReadingBL meteromBL { set; get; }
        /// <summary>
        /// The seven custom-reading services are split by value type, with separate interfaces for
        /// integer, decimal, date-time, bit, string and text readings, plus a general one.
        /// </summary>
        public ICustomReadingsManagementBL custBL { set; get; }
        public ICustomIntegerReadingsManagementBL custIntegerBL { set; get; }
        public ICustomDecimalReadingsManagementBL custDecimalBL { set; get; }
        public ICustomDateTimeReadingsManagementBL custDateBL { set; get; }
        public ICustomBitReadingsManagementBL custBitBL { set; get; }
        public ICustomStringReadingsManagementBL custStringBL { set; get; }
        public ICustomTextReadingsManagementBL custTextBL { set; get; }
        public IMeter_DigitalMeterOilWaterReadingBL meterDMOWBL { set; get; }
        public IMeter_LactTicketReadingBL meterLactTicketBL { set; get; }

    }
}
