/*
 * Plain data record describing one kind of reading: its entity and view identifiers, object type
 * links, recurrence limits and editing window. Flags are held as nullable Int64 rather than bool,
 * so callers compare against numbers and must allow for null. This class carries no JSON
 * attributes, so all its fields, including CreatedOn and ModifiedOn, use the serializer's
 * defaults.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class ReadingType
    {
        public long PK { get; set; }
        /// <summary>
        /// Flag stored as a nullable 64-bit number, as are the other Is and Allow fields in this
        /// class; null is distinct from zero.
        /// </summary>
        public Int64? AllowMultipleReadingDisplay { get; set; }
        public Int64? NumOfReadings { get; set; }

        #region Entity Fields
        public Int64? EntityID { get; set; }
        public string EntityDescription { get; set; }
        public string EntityDisplayName { get; set; }
        public string EntityRealName { get; set; }
        public Int64? EntityViewID { get; set; }
        #endregion

        #region Method Fields
        public Int64? MethodID { get; set; }
        #endregion

        #region Object Type & Sub Type Fields
        public string ObjectSubTypeName { get; set; }
        #endregion

        #region reading type fields
        public Int64? IsActive { get; set; }
        public Int64? IsAnOnDemandReadingType { get; set; }
        public Int64? IsChildViaButton { get; set; }
        public Int64? IsCustom { get; set; }
        public Int64? MinReadingRecurrence { get; set; }
        public Int64? ObjectSubTypeID { get; set; }
        public Int64? ViewObjectSubTypeID { get; set; }
        /// <summary>
        /// Plain string beside the numeric ViewObjectSubTypeID; this class neither parses it nor
        /// keeps it consistent with that field.
        /// </summary>
        public string ViewObjectSubTypeIDs { get; set; }
        public Int64? ObjectTypeID { get; set; }
        public Int64? ObjectUniqueID { get; set; }
        public Int64? ReadingRecurrenceID { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        #endregion

        #region Others
        public string ObjectTypeName { get; set; }
        public string SchemaName { get; set; }
        public string TypeName { get; set; }
        #endregion

        #region 7.2.3 Extended Fields

        public string Sections { get; set; }

        public Int64? SequenceNumber { get; set; }
        
        public Int64? RecurrenceLimitType { get; set; }

        public Int64? RecurrenceLimitValue { get; set; }
        public Int64? IsDeleteDisabled { get; set; }

        /// <summary>
        /// The only int-typed field in this class, while every other count and identifier is Int64,
        /// so code copying values between them may need a conversion.
        /// </summary>
        public int? EditableDays { get; set; }
        public Int64? EditableFromDateAttributeID { get; set; }
        public string EditableFromDateAttributeKey { get; set; }
        #endregion
    }
}
