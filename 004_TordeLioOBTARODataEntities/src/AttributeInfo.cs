/*
 * Carries the settings for one attribute as a flat property bag with no behaviour: identifiers,
 * flag values, limits, formulas and display text. Every member is an auto-property, so the
 * defaults are the type defaults: null for each nullable and string member and 0 for PK. Formulas
 * and format strings are held as raw text, and nothing here parses or checks them.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class AttributeInfo
    {
        public long PK { get; set; }
        /// <summary>
        /// The Is* members here and below are nullable longs, not bools, so a caller must test a
        /// numeric value and decide how null is treated.
        /// </summary>
        public long? IsOil { get; set; }
        public long? IsWater { get; set; }
        public long? SortOrder { get; set; }
        public Nullable<long> AttributeID { get; set; }
        public Nullable<long> AttributeTypeID { get; set; }
        public Nullable<long> CarryForwardType { get; set; }
        public Nullable<long> CreatedBy { get; set; }
        public Nullable<long> IpadSequence { get; set; }
        public Nullable<long> IsSparkline { get; set; }
        public Nullable<long> IsCalculated { get; set; }
        public Nullable<long> IsProrata { get; set; }
        public Nullable<long> IsCustom { get; set; }
        public Nullable<long> IsDisabled { get; set; }
        public Nullable<long> IsRequired { get; set; }
        public Nullable<long> IsSearchable { get; set; }
        public Nullable<long> IsSelected { get; set; }
        /// <summary>
        /// The length limits are whole numbers while the value limits below are doubles, and
        /// nothing checks that a minimum stays under its maximum.
        /// </summary>
        public Nullable<long> MaxLength { get; set; }
        public Nullable<long> MinLength { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public Nullable<long> PicklistOptionSetID { get; set; }
        public Nullable<long> LookupSetID { get; set; }
        public Nullable<long> Precision { get; set; }
        public Nullable<long> ReadingTypeID { get; set; }
        public Nullable<long> EntityViewID { get; set; }
        public Nullable<long> Sequence { get; set; }
        public Nullable<System.DateTime> CreatedOn { get; set; }
        public Nullable<double> MaxValue { get; set; }
        public Nullable<double> MinValue { get; set; }
        public Nullable<System.DateTime> ModifiedOn { get; set;  }
        public string AttributeDataType { get; set; }
        public string AttributeDescription { get; set; }
        public string AttributeDispName { get; set; }
        public string AttributeDisplayName { get; set; }
        public string AttributeEntityDisplayName { get; set; }
        /// <summary>
        /// Default and reset values are stored as strings whatever AttributeDataType holds, so a
        /// caller must convert them to the attribute's type.
        /// </summary>
        public string DefaultValue { get; set; }
        public string ResetValue { get; set; }
        public string AttributeEntityName { get; set; }
        public string AttributeName { get; set; }      
        public string AttributeTypeName { get; set; }
        public string CalculationFormula { get; set; }
        public string CarryForwardFormula { get; set; }
        public string CarryForwardTypeName { get; set; }
        public string CustomValidationFormula { get; set; }
        public string FormattingFormula { get; set; }
        public string DisplayFormat { get; set; }
        public string UnitOfMeasure { get; set; }
        /// <summary>
        /// ParentID is a nullable id, and nothing here checks that it refers to an existing record.
        /// </summary>
        public Nullable<long> ParentID { get; set; }
        public Nullable<long> IsHidden { get; set; }
        public Nullable<long> IsForGrid { get; set; }
        public Nullable<long> IsForChart { get; set; }
        public Nullable<long> IsForSort { get; set; }
        public Nullable<long> IsBulkAddEnabled { get; set; }
        public Nullable<long> IsAverageBackEnabled { get; set; }
    }
}
