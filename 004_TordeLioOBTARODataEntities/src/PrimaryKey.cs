/*
 * Plain record pairing a name with a long key and two optional 64-bit values.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class PrimaryKey
    {
        public long PK { get; set; }
        public string Name { get; set; }
        public Int64? Super { get; set; }
        public Int64? MAX { get; set; }
    }
}
