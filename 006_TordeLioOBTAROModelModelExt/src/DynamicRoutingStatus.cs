/*
 * Pairs a nullable id with a status string, with no logic or validation.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class DynamicRoutingStatus
    {
        public long? ID { get; set; }
        public string Status { get; set; }
    }
}
