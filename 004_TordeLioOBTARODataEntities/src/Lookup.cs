/*
 * Holds one lookup entry as plain properties: its ID and name, the lookup set it belongs to, and
 * the current filter's ID, type and flag.
 */
using System;
using System.Linq;

namespace TordeLio.OBTARO.DataEntities
{
    public class Lookup
    {
        public long PK { get; set; }
        public System.Nullable<long> CurrentFilterID { get; set; }
        public string CurrentFilterType { get; set; }
        public string LookupName { get; set; }
        public string LookupSetName { get; set; }
        public System.Nullable<long> IsCurrentFilter { get; set; }
        public System.Nullable<long> LookupID { get; set; }
        public System.Nullable<long> LookupSetID { get; set; }
    }
}
