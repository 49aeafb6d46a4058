using System.Collections.Generic;
using TordeLio.OBTARO.Model.Model;
using Newtonsoft.Json.Linq;

namespace TordeLio.OBTARO.Model.ModelExt
{
    /// <summary>
    /// Object visited at a stop, together with its events; EventList starts empty.
    /// </summary>
    public class StopObject : OBTAROBaseObject
    {
        public StopObject()
        {
            EventList = new List<StopObjectEvent>();
        }

        /// <summary>
        /// ID, StopObjectUniqueID and StopObjectID are separate nullable values and are set
        /// independently.
        /// </summary>
        public long? ID { get; set; }

        public long? StopID { get; set; }

        public long? StopObjectUniqueID { get; set; }

        public long? UserSequence { get; set; }

        public long? StopObjectID { get; set; }

        /// <summary>
        /// Combination of Site ID and entity type ID.
        /// </summary>
        public long? StopObjectTypeID { get; set; }

        /// <summary>
        /// IsCompleted and DailyReset are nullable longs, not bools, so null, 0 and any other
        /// number are all possible.
        /// </summary>
        public long? IsCompleted { get; set; }

        public long? DailyReset { get; set; }

        public long? EventsCount { get; set; }

        public string StopObjectType { get; set; }

        public long? TankStrappingID { get; set; }

        /// <summary>
        /// Specific type of stop object ( i.e meter, well, tank & user defined).
        /// </summary>
        public long? ObjectSubTypeID { get; set; }

        public string StopObjectName { get; set; }

        public string StopObjectImage { get; set; }

        public long? ProductSubTypeID { get; set; }

        public long? ProductTypeID { get; set; }

        public string ProducingMethodName { get; set; }

        public string ProducingStatusName { get; set; }

        /// <summary>
        /// This is used for sorting the object in spinner i.e which keeps the sequences of object once we add events.
        /// </summary>
        public long? SeqNum { get; set; }

        public List<StopObjectEvent> EventList { get; set; }

        public string Disposition { get; set; }

        /// <summary>
        /// Raw Json.NET token for the object; it stays null unless assigned.
        /// </summary>
        public JToken ObjectToken { get; set; }

        public string UserFieldValues { get; set; }

        /// <summary>
        /// A nullable int, unlike the long? fields elsewhere in this class.
        /// </summary>
        public int? IsObjectDown { get; set; }
    }
}
