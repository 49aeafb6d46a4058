/*
 * Holds one metadata list header: its ID, name, display name, and creation and change times, all
 * as plain settable properties.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class MetaDataList
    {
        public long PK { get; set; }
        public System.Nullable<long> MetaDataID { get; set; }
        public System.Nullable<System.DateTime> CreatedOn { get; set; }
        public System.Nullable<System.DateTime> ModifiedOn { get; set; }
        public string MetaDataName { get; set; }
        public string DisplayName { get; set; }
    }
}
