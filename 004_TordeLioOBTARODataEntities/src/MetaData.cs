/*
 * Holds one metadata entry: IDs, sort order, a numeric VALUE, its list, code, name, description,
 * creation and change times, and a ParentMetaDataID. Unlike the reading classes, IsActive and
 * Selectable are nullable bools rather than longs, and the timestamps carry no UTC converter.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class MetaData
    {
        public long PK { get; set; }
        public System.Nullable<long> ID { get; set; }
        public System.Nullable<long> MetaDataID { get; set; }
        public System.Nullable<long> SortOrder { get; set; }
        public System.Nullable<long> VALUE { get; set; }
        public System.Nullable<long> MetaDataList { get; set; }
        public System.Nullable<DateTime> CreatedOn { get; set; }
        public System.Nullable<DateTime> ModifiedOn { get; set; }
        public string Code { get; set; }
        public string MetaDataName { get; set; }
        public string MetaDataDescription { get; set; }
        public System.Nullable<bool> IsActive { get; set; }
        public System.Nullable<bool> Selectable { get; set; }
        public System.Nullable<long> ParentMetaDataID { get; set; }
    }
}
