/*
 * Plain data record for one numbered reading of a meter: open and close readings and temperatures,
 * volumes and factors as nullable decimals, audit stamps, and five slots each of user-defined
 * values. mainEntities exposes it through a DbSet. ColorCodeDict works as in MeterLactTicket: the
 * JSON text in ColorCodeBlob is parsed once into a string-to-byte map and cached, and after that
 * the two are not synchronized.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DataEntities
{
	public class OdoMeterReading
	{
		public long PK { get; set; }
		public string UUID { get; set; }
		public long MeterID { get; set; }
		/// <summary>
		/// Excluded from JSON, so the color data travels with this object only through whatever
		/// stores this property directly.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string ColorCodeBlob { get; set; }
		public long? IsCompleted { get; set; }
		public long? CalculationTypeID { get; set; }
		public long? AuthorityLevelID { get; set; }
		public long? DataInputMethodID { get; set; }
		public long? FinalizedBy { get; set; }
		public long? IsFinalized { get; set; }
		/// <summary>
		/// Non-nullable, as are PK and MeterID, so an unset value is 0 rather than null.
		/// </summary>
		public long ReadingNumber { get; set; }
		/// <summary>
		/// The date and the time are held separately; ReadingTime is free text with no format
		/// enforced here.
		/// </summary>
		public DateTime ReadingDate { get; set; }
		public string ReadingTime { get; set; }
		public long? ShouldSync { get; set; }
		public long? ColorCode { get; set; }
		public decimal? BaseSaltAndWater { get; set; }
		public decimal? CloseReading { get; set; }
		public decimal? CloseTemperature { get; set; }
		public decimal? GrossVolume { get; set; }
		public decimal? LactCompressibilityFactor { get; set; }
		public decimal? LactDensity { get; set; }
		public decimal? LactMeterFactor { get; set; }
		public decimal? NetVolume { get; set; }
		public decimal? ObservedGravity { get; set; }
		public decimal? ObservedTemperature { get; set; }
		public decimal? OpenReading { get; set; }
		public decimal? OpenTemperature { get; set; }
		public string Comments { get; set; }
		public long? IsDeleted { get; set; }
		public long? IsSyncedToServer { get; set; }
		public long? ModifiedBy { get; set; }
		public long? CreatedBy { get; set; }
		/// <summary>
		/// These two stamps are the only dates serialized through JsonUTCDateConverter.
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(JsonUTCDateConverter))]
		public DateTime? ModifiedOn { get; set; }
		[Newtonsoft.Json.JsonConverter(typeof(JsonUTCDateConverter))]
		public DateTime? CreatedOn { get; set; }
		public decimal? UserDecimal1 { get; set; }
		public decimal? UserDecimal2 { get; set; }
		public decimal? UserDecimal3 { get; set; }
		public decimal? UserDecimal4 { get; set; }
		public decimal? UserDecimal5 { get; set; }
		public long? UserInteger1 { get; set; }
		public long? UserInteger2 { get; set; }
		public long? UserInteger3 { get; set; }
		public long? UserInteger4 { get; set; }
		public long? UserInteger5 { get; set; }
		public string UserString1 { get; set; }
		public string UserString2 { get; set; }
		public string UserString3 { get; set; }
		public string UserString4 { get; set; }
		public string UserString5 { get; set; }
		public long? UserPicklist1 { get; set; }
		public long? UserPicklist2 { get; set; }
		public long? UserPicklist3 { get; set; }
		public long? UserPicklist4 { get; set; }
		public long? UserPicklist5 { get; set; }
		public DateTime? UserDate1 { get; set; }
		public DateTime? UserDate2 { get; set; }
		public DateTime? UserDate3 { get; set; }
		public DateTime? UserDate4 { get; set; }
		public DateTime? UserDate5 { get; set; }
		public long? UserLookup1 { get; set; }
		public long? UserLookup2 { get; set; }
		public long? UserLookup3 { get; set; }
		public long? UserLookup4 { get; set; }
		public long? UserLookup5 { get; set; }
		public long? UserBit1 { get; set; }
		public long? UserBit2 { get; set; }
		public long? UserBit3 { get; set; }
		public long? UserBit4 { get; set; }
		public long? UserBit5 { get; set; }
		/// <summary>
		/// Button slots are not serialized, while bits, lookups and the other user slots are.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public long? UserButton1 { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public long? UserButton2 { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public long? UserButton3 { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public long? UserButton4 { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public long? UserButton5 { get; set; }

		/// <summary>
		/// Cache behind ColorCodeDict; null means it has not been built yet.
		/// </summary>
		private Dictionary<string, byte> _colorCodeDict;
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<string, byte> ColorCodeDict
		{
			get
			{
				if (_colorCodeDict == null)
				{
					// An absent or whitespace-only blob gives an empty map, so callers can add
					// entries without a null check.
					if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
					{
						// Invalid JSON, or a number that does not fit a byte, throws here and
						// leaves the cache null, so the next read tries again.
						var localDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
						// The blob "null" parses to a null dictionary, which is replaced by an
						// empty one.
						if (localDict != null)
						{
							_colorCodeDict = localDict;
						}
						else
						{
							_colorCodeDict = new Dictionary<string, byte>();
						}
					}
					else
					{
						_colorCodeDict = new Dictionary<string, byte>();
					}
				}
				return _colorCodeDict;
			}
			set
			{
				// Does not write back to ColorCodeBlob. Setting null makes the next get reparse
				// the blob.
				_colorCodeDict = value;
			}
		}
	}
}
