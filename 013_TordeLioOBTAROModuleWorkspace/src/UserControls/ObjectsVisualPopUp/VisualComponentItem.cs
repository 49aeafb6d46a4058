namespace TordeLio.OBTAROModule.Workspace.UserControls.ObjectsVisualPopUp
{
    /// <summary>
    /// An object drawn in the visual popup; ObjectToStyleConverter picks its style from the object
    /// type and product sub type.
    /// </summary>
    public class VisualComponentItem
    {
        public string objType { get; set; }

        public string ProductSubTypeName { get; set; }
    }
}
