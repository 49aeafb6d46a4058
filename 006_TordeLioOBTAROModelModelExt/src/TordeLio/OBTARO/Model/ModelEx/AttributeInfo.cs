/*
 * A separate type from the mapped DataEntities.AttributeInfo, with an id marked [Key], a nullable
 * long and a string.
 */
using System.ComponentModel.DataAnnotations;

namespace TordeLio.OBTARO.Model.ModelEx
{
    public class AttributeInfo
    {
        [Key]
        public int id { get; set; }
        public long? AttributeValueModifiedByID { get; set; }
        public string AttributeValueModifiedByName { get; set; }
    }
}
