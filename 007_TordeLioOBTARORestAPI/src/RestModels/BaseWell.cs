/*
 * Abstract base for well readings. It adds to ReadingType a row key, an entity key, a well key,
 * the input method, and the same five-per-kind user slots as the meter and tank bases. The three
 * keys are plain longs, so each reads as 0 when the JSON leaves it out. The remaining fields are
 * nullable and stay null.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public  abstract class BaseWell:ReadingType
    {
        /// <summary>
        /// The property is named in lowercase. Json.NET matches names case-insensitively when
        /// reading, so "ID" or "id" both bind here, but on output it is written as "id".
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// EntityId and WellID can't hold null, so a JSON null for either makes the serializer
        /// raise an error.
        /// </summary>
        public long EntityId { get; set; }
        public long WellID { get; set; }
        public Nullable<long> DataInputMethodID { get; set; }
         
        
        public Nullable<decimal> UserDecimal1 { get; set; }
        public Nullable<decimal> UserDecimal2 { get; set; }
        public Nullable<decimal> UserDecimal3 { get; set; }
        public Nullable<decimal> UserDecimal4 { get; set; }
        public Nullable<decimal> UserDecimal5 { get; set; }
        public Nullable<long> UserInteger1 { get; set; }
        public Nullable<long> UserInteger2 { get; set; }
        public Nullable<long> UserInteger3 { get; set; }
        public Nullable<long> UserInteger4 { get; set; }
        public Nullable<long> UserInteger5 { get; set; }
        public string UserString1 { get; set; }
        public string UserString2 { get; set; }
        public string UserString3 { get; set; }
        public string UserString4 { get; set; }
        public string UserString5 { get; set; }
        public Nullable<long> UserPicklist1 { get; set; }
        public Nullable<long> UserPicklist2 { get; set; }
        public Nullable<long> UserPicklist3 { get; set; }
        public Nullable<long> UserPicklist4 { get; set; }
        public Nullable<long> UserPicklist5 { get; set; }
        public Nullable<System.DateTime> UserDate1 { get; set; }
        public Nullable<System.DateTime> UserDate2 { get; set; }
        public Nullable<System.DateTime> UserDate3 { get; set; }
        public Nullable<System.DateTime> UserDate4 { get; set; }
        public Nullable<System.DateTime> UserDate5 { get; set; }
        /// <summary>
        /// Bit slots are held as nullable long, not bool.
        /// </summary>
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get; set; }
    }
}
