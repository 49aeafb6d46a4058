using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// An attribute of an AuxReadings reading together with the name of the section (from the
    /// reading type's Sections JSON) it is shown under; an empty name means no section.
    /// </summary>
    public class AttributeGroup
    {
        public AttributeGroup(AttributeInfo attr, string sectionName)
        {
            attrInfo = attr;
            SectionName = sectionName;
        }

        public AttributeInfo attrInfo { get; set; }

        public string SectionName { get; set; }
    }

    /// <summary>
    /// One entry of the location hierarchy the workspace lists (a stop or a stop object), with
    /// its default and user-chosen sequence. Clone gives the copy the sequence popup edits; a row
    /// shows the entry's name and follows its UserSequence.
    /// </summary>
    public class Criteria : ICloneable, INotifyPropertyChanged
    {
        private long _userSequence;

        public event PropertyChangedEventHandler PropertyChanged;

        public long? ID { get; set; }

        public string Name { get; set; }

        /// <summary>"Well", "Tank", "Meter" or "Equipment" for a stop object.</summary>
        public string ObjType { get; set; }

        public string ProductSubTypeName { get; set; }

        public long DefaultSequence { get; set; }

        public long UserSequence
        {
            get => _userSequence;
            set { _userSequence = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserSequence")); }
        }

        public object Clone()
        {
            var copy = (Criteria)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// The readings of the current object that ReadingEditabilityFromAdminConfig searches for the
    /// editable-from date of one reading type.
    /// </summary>
    public class ReadingDataToCalculateEditableReading
    {
        public string ReadingTypeEntityName { get; set; }
        public bool IsCustom { get; set; }
        public long EditableFromDateAttributeKeyId { get; set; }
        public CustomReadingInfo CustomReading { get; set; } = new CustomReadingInfo();
        public ObservableCollection<WellReading> WellReadings { get; set; }
        public ObservableCollection<WellTest> WellTests { get; set; }
        public ObservableCollection<DownTimeEvent> DownTimeEvents { get; set; }
        public ObservableCollection<EquipmentReading> EquipmentReadings { get; set; }
        public ObservableCollection<SinglePhaseOilTankReading> SinglePhaseOilTankReadings { get; set; }
        public ObservableCollection<SinglePhaseWaterTankReading> SinglePhaseWaterTankReadings { get; set; }
        public ObservableCollection<DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReadings { get; set; }
        public ObservableCollection<TankRunTicket> TankRunTickets { get; set; }
        public ObservableCollection<DigitalMeterGasReading> DigitalMeterGasReadings { get; set; }
        public ObservableCollection<DigitalMeterOilWaterReading> DigitalMeterOilWaterReadings { get; set; }
        public ObservableCollection<LactMeterReading> LACTMeters { get; set; }
        public ObservableCollection<MeterLactTicket> LACTTickets { get; set; }
        public ObservableCollection<OdoMeterReading> OdoMeterReadings { get; set; }
    }

    /// <summary>Chart settings an AuxReadings host may pass in through its chartConfiguration property.</summary>
    public class ChartConfiguration
    {
    }

    /// <summary>Stop object type IDs, as the StopObjectTypeID values of stop objects and events.</summary>
    public enum OBTAROStopObjectType : long
    {
        Well = 1,
        Meter = 2,
        Tank = 3,
        Equipment = 4
    }

    /// <summary>Colour codes kept in a reading's ColorCodeDict (see ColorCodeConverter for the colours).</summary>
    public enum ColorCodes : byte
    {
        ManuallyChanged = 4,
        ColorCodeYellow = 4
    }

    public enum ColorCoding : byte
    {
        /// <summary>A value recalculated after a manual change to the value it depends on.</summary>
        REALTIME_AFTER_MAN_CHANGE = 6
    }

    /// <summary>Ticket type codes (MetaDataCode of the run-ticket type pick list).</summary>
    public enum TankRunTicketTypeEnum
    {
        ZeroTTCustomFields
    }

    /// <summary>What happened to a ticket when its day's ticket count is updated.</summary>
    public enum OperationType
    {
        Edit
    }
}
