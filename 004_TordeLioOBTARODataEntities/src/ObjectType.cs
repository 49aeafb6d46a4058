/*
 * Plain record pairing an optional object type id with a name.
 */
namespace TordeLio.OBTARO.DataEntities
{
	public class ObjectType
	{
		public long PK { get; set; }
		public long? ObjectTypeID { get; set; }
		public string Name { get; set; }
	}
}
