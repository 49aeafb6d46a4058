/*
 * Extends BaseReading with one ObservableRangeEnabled collection for each custom reading kind,
 * plus a CallLog list. The constructor creates all of them empty, so a new instance exposes no
 * null collection until a caller assigns one. ReadingInfo builds this instance in ClearReadings
 * and nulls its members in ClearObjRefs.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class CustomReadingInfo : BaseReading
    {
        public CustomReadingInfo()
        {
            CustomReadings = new ObservableRangeEnabled<CustomReading>();
            DecimalReadings = new ObservableRangeEnabled<DecimalReading>();
            IntegerReadings = new ObservableRangeEnabled<IntegerReading>();
            StringReadings = new ObservableRangeEnabled<StringReading>();
            TextReadings = new ObservableRangeEnabled<TextReading>();
            DateReadings = new ObservableRangeEnabled<DateReading>();
            BitReadings = new ObservableRangeEnabled<BitReading>();
            // AuxRdngsCounts is a plain List, not an observable collection, so adding to it raises
            // no change notification.
            AuxRdngsCounts = new List<CallLog>();
        }

        public ObservableRangeEnabled<CustomReading> CustomReadings { get; set; }

        public ObservableRangeEnabled<DecimalReading> DecimalReadings { get; set; }

        public ObservableRangeEnabled<IntegerReading> IntegerReadings { get; set; }

        public ObservableRangeEnabled<StringReading> StringReadings { get; set; }

        public ObservableRangeEnabled<TextReading> TextReadings { get; set; }

        public ObservableRangeEnabled<DateReading> DateReadings { get; set; }

        public ObservableRangeEnabled<BitReading> BitReadings { get; set; }

        public List<CallLog> AuxRdngsCounts { get; set; }
    }
}
