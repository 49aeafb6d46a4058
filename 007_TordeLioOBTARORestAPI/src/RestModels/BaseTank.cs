/*
 * Abstract base for tank readings. It adds to ReadingType a tank key, a stop object, a row key, a
 * single-phase tank link and the same five-per-kind user slots as the meter base. All fields
 * except TankID are nullable, so only TankID reads as a number when the JSON leaves it out.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public abstract class BaseTank:ReadingType
    {
       
      
        /// <summary>
        /// TankID is a plain long. If the JSON omits it, the value reads as 0, so a 0 here can't be
        /// told apart from a missing key.
        /// </summary>
        public long TankID { get; set; }
        public Nullable<long> StopObjectID { get; set; }
        /// <summary>
        /// ID is separate from TankID. It is nullable and can stay null while TankID is filled in.
        /// </summary>
        public Nullable<long> ID { get; set; }
        /// <summary>
        /// Nullable link to a single-phase tank. It is null when the JSON gives none.
        /// </summary>
        public Nullable<long> SinglePhaseTankID { get; set; }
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
        /// Bit slots are held as nullable long, like the integer slots, and not as bool.
        /// </summary>
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get;set;}
         


    }
}
