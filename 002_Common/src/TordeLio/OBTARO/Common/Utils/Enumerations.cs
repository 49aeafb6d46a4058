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
        /// table names, UI names). Each name has its own value, so ToString() gives it back.
        /// </summary>
        public enum ReadingObjectType
        {
            ClassObject,
            CustomReading,
            Equipment,
            Well_WellReading,
            WellTestReading,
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
            DigitalGasVolume,
            DigitalMeterGas,
            DigitalMeterGASReading,
            DigitalMeterGasReading,
            DigitalMeterOilWater,
            DigitalMeterOilWaterReading,
            DigitalOilWaterMeter,
            DigitalOilWaterVolume,
            DownTimeEvent,
            DualPhaseOilWater,
            DualPhaseOilWaterTank,
            DualPhaseOilWaterTankReading,
            DualPhaseTank,
            DUALTANK,
            EQUIPMENT,
            EquipmentChangeOut,
            EquipmentReading,
            GAS_LACT,
            GasDigitalMeter,
            GasLiquidMeter,
            GASMETER,
            IntegerReading,
            LACT,
            LACTMETER,
            LACTMeter,
            LactMeter,
            LACTMeterReading,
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
            MECHMETER,
            MeterGasDigitalReading,
            MeterLACTReading,
            MeterLactTicket,
            MeterOdometerReading,
            MeterOilWaterDigitalReading,
            Odo,
            OdoMeter,
            OdometerMeter,
            OdometerMeterReading,
            OdoMeterReading,
            OIL_LACT_RUN_TICKET,
            OilWaterDigitalMeter,
            OILWATERMETER,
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
            SinglePhaseOil,
            SinglePhaseOilTank,
            SinglePhaseOilTankReading,
            SinglePhaseWater,
            SinglePhaseWaterTank,
            SinglePhaseWaterTankReading,
            StringReading,
            TANK,
            TANK_RUN_TICKET,
            TankOilReading,
            TankOilWaterReading,
            TankRunTicket,
            TankWaterReading,
            TextReading,
            WATERTANK,
            Well,
            WELL,
            WellReading,
            WellTest
        }
    }
}
