/*
 * Groups one ReadingType with seven typed reading lists, one per value kind, so a single custom
 * event can carry readings of several kinds at once.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
   public class CustomEventReading
   {
       public ReadingType ReadingType { get; set; }

       public List<CustomReading> CustomReadings { get; set; }

       public List<IntegerReading> IntegerReadings { get; set; }

       public List<StringReading> StringReadings { get; set; }

       public List<DecimalReading> DecimalReadings { get; set; }

       public List<DateReading> DateReadings { get; set; }

       public List<BitReading> BitReadings { get; set; }

       public List<TextReading> TextReadings { get; set; }

       /// <summary>
       /// Fills every list with an empty one, so callers can add to or iterate any of them without
       /// a null check.
       /// </summary>
       public CustomEventReading()
        {
            CustomReadings = new List<CustomReading>();
            IntegerReadings = new List<IntegerReading>();
            StringReadings = new List<StringReading>();
            DecimalReadings = new List<DecimalReading>();
            DateReadings = new List<DateReading>();
            BitReadings = new List<BitReading>();
            TextReadings = new List<TextReading>();
        }
   }
}
