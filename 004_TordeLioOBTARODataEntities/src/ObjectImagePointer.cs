/*
 * Plain record linking an image URL to a route, stop or stop object, with sync flag and audit
 * fields; every link is optional.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
	public class ObjectImagePointer
	{
		public long PK { get; set; }
		public long? RouteID { get; set; }
		public long? StopID { get; set; }
		public long? StopObjectID { get; set; }
		public long? StopObjectTypeID { get; set; }
		public string StopObjectType { get; set; }
		public string ImageURL { get; set; }
		public long? ShouldSync { get; set; }
		public long? CreatedBy { get; set; }
		public long? ModifiedBy { get; set; }
		public DateTime? CreatedOn { get; set; }
		public DateTime? ModifiedOn { get; set; }
	}
}
