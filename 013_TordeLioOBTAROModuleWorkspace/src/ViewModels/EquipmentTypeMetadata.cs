namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>
    /// An equipment type (product type metadata) offered by the equipment type filter, with
    /// whether the user has it ticked.
    /// </summary>
    public class EquipmentTypeMetadata
    {
        public long? MetaDataId { get; set; }

        /// <summary>The type's name, shown in the filter.</summary>
        public string MetaDataName { get; set; }

        public bool IsSelected { get; set; }
    }
}
