using System.ComponentModel;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>
    /// An equipment type (product type metadata) offered by the equipment type filter, with
    /// whether the user has it ticked.
    /// </summary>
    public class EquipmentTypeMetadata : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public long? MetaDataId { get; set; }

        /// <summary>The type's name, shown in the filter.</summary>
        public string MetaDataName { get; set; }

        /// <summary>Raises its change: "Select All" ticks and unticks the rows in code.</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected")); }
        }
    }
}
