/*
 * Abstract base for meter readings. It extends ReadingType with a row key, the digital meter the
 * reading belongs to, the input method, and five slots each of user-defined decimal, integer,
 * string, picklist, date and bit values. DigitalMeterGASReading and DigitalMeterOilWaterReading
 * derive from it, so every field here is shared by both. Every member is nullable, so a JSON body
 * that leaves any of them out still deserializes and the field stays null.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public abstract class BaseMeter:ReadingType
    {
        /// <summary>
        /// Nothing in this class checks that ID or DigitalMeterID is set, so a reading can reach
        /// the caller with both still null.
        /// </summary>
        public Nullable<long> ID { get; set; }
        public Nullable<long> DigitalMeterID { get; set; }

        public Nullable<long> DataInputMethodID { get; set; }

        /// <summary>
        /// The user slots are fixed at five per kind, and callers fill them by position, for
        /// example UserDecimal3.
        /// </summary>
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
        /// Bit slots are nullable long, not bool, so a flag travels as a number and null stays
        /// distinct from 0.
        /// </summary>
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get; set; }
		
    }
}
