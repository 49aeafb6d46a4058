/*
 * Groups a list of object ids with one object type, entity and entity view id and a
 * SyncDataRequest. One bulk add can therefore target many objects.
 */
using System.Collections.Generic;
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class BulkAddEventData
    {
        public BulkAddEventData()
        {
            ObjectIds = new List<long>();
        }

        public List<long> ObjectIds { get; set; }

        public long ObjectTypeId { get; set; }

        public long EntityId { get; set; }

        public long EntityViewId { get; set; }

        public SyncDataRequest Reading { get; set; }
    }
}
