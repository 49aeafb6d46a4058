/*
 * Holds an object subtype id with an entity name and a product type string.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class StopObjectIcon
    {
        public long? ObjectSubTypeID { get; set; }
        public string EntityRealName { get; set; }
        public string ProductType { get; set; }
    }
}
