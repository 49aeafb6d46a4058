/*
 * LACT ticket for a meter. It holds the meter, purchaser, transporter, stop and disposition keys,
 * the ticket date, time and number, readings and temperatures, gravity, sediment and water,
 * factors, and gross, adjusted and net volumes. The JSON key "ID" is mapped to TicketID. Every
 * field is nullable, and OnError swallows errors on any field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class MeterLactTicket : ReadingType
    { 
/// <summary>
/// The meter and party keys are all optional, and nothing here checks that they exist.
/// </summary>
public Nullable<long> MeterID { get; set; }
public Nullable<long> ColorCode { get; set; }
public Nullable<long> DispositionID { get; set; }

/// <summary>
/// A flag held as nullable long. Null means it was not sent.
/// </summary>
public Nullable<long> IsVolumeCorrected { get; set; }
public Nullable<long> PurchaserID { get; set; }
public Nullable<long> StopID { get; set; }
public Nullable<long> TransporterID { get; set; }

/// <summary>
/// The ticket date is a DateTime, while TicketTime is a separate string.
/// </summary>
public Nullable<System.DateTime> TicketDate { get; set; }
public Nullable<decimal> APIGravity { get; set; }
public Nullable<decimal> BaseSaltAndWater { get; set; }
public Nullable<decimal> CalibrationFactor { get; set; }
public Nullable<decimal> CloseReading { get; set; }
public Nullable<decimal> CloseTemperature { get; set; }
/// <summary>
/// Gross, adjusted gross and net volumes are carried as supplied. Nothing here computes them from
/// the readings or factors.
/// </summary>
public Nullable<decimal> GrossAdjOilVol { get; set; }
public Nullable<decimal> GrossVolume { get; set; }
public Nullable<decimal> LinePressure { get; set; }
public Nullable<decimal> NetVolume { get; set; }
public Nullable<decimal> ObservedGravity { get; set; }
public Nullable<decimal> ObservedTemperature { get; set; }
public Nullable<decimal> OpenReading { get; set; }
public Nullable<decimal> OpenTemperature { get; set; }
public Nullable<decimal> ShrinkFactor { get; set; }
/// <summary>
/// The ticket number is a string, so leading zeros and letters are kept.
/// </summary>
public string TicketNumber { get; set; }

/// <summary>
/// Pins the JSON key to "TicketTime", so renaming this property does not change the wire name.
/// </summary>
[JsonProperty("TicketTime")]
public string TicketTime { get; set; }
/// <summary>
/// The JSON key "ID" binds to TicketID. A payload must send the ticket key as "ID" or TicketID
/// stays null.
/// </summary>
[JsonProperty("ID")]
public Nullable<long> TicketID { get; set; }


/// <summary>
/// UUID is separate from TicketID, and either can be null.
/// </summary>
public string UUID { get; set; }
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

/// <summary>
/// Json.NET calls this on any error for this object. Setting Handled lets it carry on, and the bad
/// property keeps its prior value.
/// </summary>
[OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    
    
    }
}
