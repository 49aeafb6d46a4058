namespace TordeLio.OBTARO.Common.Utils
{
    /// <summary>
    /// The enumerations shared by all parts (imported with "using static").
    /// </summary>
    public static class Enumerations
    {
        public enum YesNo
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// Object type ids as the database keeps them (StopObjectTypeID / ObjectTypeID).
        /// </summary>
        public enum ObjectType
        {
            Well = 1,
            Meter = 2,
            Tank = 3,
            Equipment = 4,
            REST_WELL,
            REST_TANK,
            REST_METER
        }

        /// <summary>
        /// The same ids under the name the RestAPI uses.
        /// </summary>
        public enum ObjectTypeIndices
        {
            Well = 1,
            Meter = 2,
            Tank = 3,
            Equipment = 4
        }

        public enum FormulaLocations
        {
            CommonFormula,
            CalculationFormula,
            CarryForwardFormula,
            CustomValidationFormula,
            Calculated,
            Source,
            Anywhere,
            AllReadingFormulas,
            CALCULATION = CalculationFormula,
            Calculation = CalculationFormula
        }

        /// <summary>
        /// Action of a formatting formula, parsed from the formula text; a name containing
        /// "clear" also clears the value.
        /// </summary>
        public enum FormattingFormulaActionType
        {
            Enable_if,
            Disable_if,
            Disable_and_clear_if,
            Show_if,
            Hide_if,
            Hide_and_clear_if,
            Neutral,
            NoChange,
            Enable,
            Enabled,
            Disable,
            Show,
            Hide,
            ClearandDisable,
            ClearandEnable,
            ClearandHide,
            DisableandClear,
            DisableandHide
        }

        /// <summary>
        /// Names of the local log tables (the L-prefixed reading tables).
        /// </summary>
        public enum LogTableNames
        {
            LBitReading,
            LCustomEntity,
            LDateReading,
            LDecimalReading,
            LDigitalMeterGASReading,
            LDigitalMeterOilWaterReading,
            LDowntimeEvent,
            LDualPhaseOilWaterTankReading,
            LEquipmentReading,
            LIntegerReading,
            LLACTMeterReading,
            LMeterLACTTicket,
            LOdometerMeterReading,
            LSinglePhaseOilTankReading,
            LSinglePhaseWaterTankReading,
            LStringReading,
            LTankRunTicket,
            LTextReading,
            LWellReading,
            LWellTestReading
        }

        /// <summary>
        /// Reading kinds under the names the parts use for them (entity names, REST names, log
        /// table names, UI names). The other names of a reading kind are aliases of its entity
        /// name (the same value), so a kind parsed from an EntityRealName meets every case and
        /// comparison of that kind. Values ascend in declaration order and each kind's entity name
        /// stands where Enum's binary search over the values finds it, so ToString() gives the
        /// entity name; a case variant of an entity name comes after it, for case-insensitive parsing.
        /// </summary>
        public enum ReadingObjectType
        {
            ClassObject,
            CustomReading,
            Well_WellReading,
            WellTestReading,
            WellTest = WellTestReading,
            Tank_RunTicketReading,
            Tank_SinglePhaseReading,
            Tank_SinglePhaseWaterReading,
            Tank_DualPhaseReading,
            Meter_DMGasReading,
            Meter_DMOilReading,
            Meter_OdoReading,
            Meter_LactMeterReading,
            Meter_LactTicketReading,
            BitReading,
            DateTimeReading,
            DecimalReading,
            DIGITAL_METER_GAS,
            DIGITAL_METER_OIL,
            DigitalMeterGas,
            GasDigitalMeter,
            DigitalGasVolume = GasDigitalMeter,
            DigitalMeterGasReading = GasDigitalMeter,
            MeterGasDigitalReading = GasDigitalMeter,
            GASMETER = GasDigitalMeter,
            DigitalMeterGASReading,
            DigitalMeterOilWater,
            OilWaterDigitalMeter,
            DigitalOilWaterMeter = OilWaterDigitalMeter,
            DigitalMeterOilWaterReading = OilWaterDigitalMeter,
            DigitalOilWaterVolume = OilWaterDigitalMeter,
            MeterOilWaterDigitalReading = OilWaterDigitalMeter,
            OILWATERMETER = OilWaterDigitalMeter,
            DownTimeEvent,
            DualPhaseOilWaterTank,
            DualPhaseOilWater = DualPhaseOilWaterTank,
            DualPhaseOilWaterTankReading = DualPhaseOilWaterTank,
            DualPhaseTank = DualPhaseOilWaterTank,
            TankOilWaterReading = DualPhaseOilWaterTank,
            DUALTANK = DualPhaseOilWaterTank,
            EquipmentChangeOut,
            Equipment,
            EQUIPMENT = Equipment,
            EquipmentReading = Equipment,
            GAS_LACT,
            GasLiquidMeter,
            IntegerReading,
            LactMeter,
            LACTMeter,
            LACT = LACTMeter,
            LACTMeterReading = LACTMeter,
            LACTMETER = LACTMeter,
            MeterLACTReading = LACTMeter,
            LACTMeterTicket,
            LBitReading,
            LDateReading,
            LDecimalReading,
            LDigitalMeterGASReading,
            LDigitalMeterOilWaterReading,
            LDowntimeEvent,
            LDualPhaseOilWaterTankReading,
            LEquipmentReading,
            LIntegerReading,
            LLACTMeterReading,
            LMeterLACTTicket,
            LOCustomEntity,
            LOdometerMeterReading,
            LSinglePhaseOilTankReading,
            LSinglePhaseWaterTankReading,
            LStringReading,
            LTankRunTicket,
            LTextReading,
            LWellReading,
            LWellTestReading,
            MeterLactTicket,
            OdometerMeterReading,
            OdometerMeter = OdometerMeterReading,
            OdoMeter = OdometerMeterReading,
            Odo = OdometerMeterReading,
            OdoMeterReading = OdometerMeterReading,
            MeterOdometerReading = OdometerMeterReading,
            MECHMETER = OdometerMeterReading,
            OIL_LACT_RUN_TICKET,
            ReadingBit,
            ReadingDatetime,
            ReadingDecimal,
            ReadingInteger,
            ReadingString,
            ReadingText,
            REST_WELL,
            RunTicketMeter,
            SINGLE_PHASE_OIL,
            SINGLE_PHASE_WATER,
            SinglePhaseOilTank,
            SinglePhaseOil = SinglePhaseOilTank,
            TankOilReading = SinglePhaseOilTank,
            SinglePhaseOilTankReading = SinglePhaseOilTank,
            TANK = SinglePhaseOilTank,
            SinglePhaseWaterTank,
            SinglePhaseWaterTankReading = SinglePhaseWaterTank,
            SinglePhaseWater = SinglePhaseWaterTank,
            TankWaterReading = SinglePhaseWaterTank,
            WATERTANK = SinglePhaseWaterTank,
            StringReading,
            TANK_RUN_TICKET,
            TankRunTicket,
            TextReading,
            Well,
            WellReading = Well,
            WELL = Well
        }
    }
}
