namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>
    /// An equipment type (product type metadata) offered by the equipment type filter, with
    /// whether the user has it ticked.
    /// </summary>
    public class EquipmentTypeMetadata
    {
        public long? MetaDataId { get; set; }

        public bool IsSelected { get; set; }
    }
}
