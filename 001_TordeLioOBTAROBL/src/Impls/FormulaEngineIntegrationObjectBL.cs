/*
 * Recalculates and revalidates the attributes of a reading after one attribute changes, and clears
 * the values that a formatting formula marks for clearing. The constructor creates the data-access
 * objects and the computation and validation engines, and fills a shared set of math keywords.
 * CalculateCascadingFormulae walks a stack of changed attributes and calls
 * CalculateDependentAttributes for each one. That call picks the calculated attributes whose
 * formulas mention the changed attribute and recomputes them. The names of those whose value
 * changed are matched back to attributes and pushed onto the stack. GetInvalidOrValidAttrs walks
 * formatting formulas the same way and calls ClearAttrValue for clearing actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using Tordelio.OBTARO.FormulaEngine;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Interfaces;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using System.Reflection;
using System.Text.RegularExpressions;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using ObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        #region properties

	    /// <summary>
	    /// Data-access objects, one per reading family, each created fresh by the constructor.
	    /// CalculateDependentAttributes falls back to _AttrInfoDAL when no attribute list is
	    /// passed, and to _readingTypeDAL when no reading type list is passed.
	    /// </summary>
	    IAttributeInfoManagementDAL _AttrInfoDAL;
	    IReadingTypeManagementDAL _readingTypeDAL;
        ITankStrappingManagementDAL _tankStrappingDAL;
        ITank_TankManagementDAL _tankDAL;
        IStopObjectManagementDAL _stopObjDAL;
        IMetaDataDAL _metaDataDAL;
        IWell_WellReadingDAL _wellReadingDAL;
        IWell_WellTestReadingDAL _wellTestsDAL;
        ITank_SinglePhaseOilTankReadingDAL _spOilTankDAL;
        ITank_SinglePhaseWaterTankReadingDAL _spWaterTankDAL;
        ITank_DualPhaseOilWaterTankReadingDAL _dpOilWaterTankDAL;
        ITank_RunTicketReadingDAL _tankRunTicketDAL;
        IMeter_DigitalMeterGasReadingDAL _digGasMeterDAL;
        IMeter_DigitalMeterOilWaterReadingDAL _digOilWaterMeterDAL;
        IMeter_LactMeterReadingDAL _lactMeterReadingDAL;
        IMeter_LactTicketReadingDAL _lactMeterTicketDAL;
        IEquipmentReadingManagementDAL _equipmentReadingDAL;

        ICustomStringReadingsDAL _CustomStringRDAL;
        ICustomDecimalReadingsDAL _CustomDecimalRDAL;
        ICustomIntegerReadingsDAL _CustomIntRDAL;
        ICustomDateTimeReadingsDAL _CustomDateTimeRDAL;
	    ICustomReadingsManagementDAL _CustomReadingDAL;
	    /// <summary>
	    /// Matches a two-part bracketed operand such as [A].[B]. Because [^\]]* allows zero
	    /// characters, an empty pair such as [].[B] also matches.
	    /// </summary>
	    const string CalculationFormulaRegEx = @"\[[^\]]*\]\.\[[^\]]*\]";
	    /// <summary>
	    /// Matches a single bracketed operand such as [A]. In [A].[B] it matches [A] and [B]
	    /// separately.
	    /// </summary>
	    const string OneOperandPartRegex = @"\[[^\]]*\]";

	    private IFormulaEngineFactory itfFEFactory;
        private IFormulaEngine itfCompEngine;
        private IFormulaEngine itfValiEngine;
        /// <summary>
        /// Static, so every instance shares it. Yet each constructor call replaces it with a fresh
        /// set, and CalculateCascadingFormulae and GetInvalidOrValidAttrs each construct a new
        /// instance.
        /// </summary>
        private static HashSet<string> MathKeyWords;

        private Regex oneOperandPartRegex = new Regex(OneOperandPartRegex,
                RegexOptions.IgnoreCase);

        private Regex twoOperandPartRegex = new Regex(CalculationFormulaRegEx,
                    RegexOptions.IgnoreCase);

        #endregion
        
        #region Constructor
        /// <summary>
        /// Builds every dependency directly, so each new instance gets its own data-access objects
        /// and formula engines.
        /// </summary>
        public FormulaEngineIntegrationObjectBL()
        {
            _AttrInfoDAL = new AttributeInfoDAL();
            _readingTypeDAL = new ReadingTypeDAL();
            _tankDAL = new TankObjectDAL();
            _tankStrappingDAL = new TankStrappingObjectDAL();

		    _stopObjDAL = new StopObjectDAL();
		    _metaDataDAL = new MetaDataDAL();

		    _wellReadingDAL = new WellReadingObjectDAL();
		    _wellTestsDAL = new WellTestObjectDAL();

            _spOilTankDAL = new SinglePhaseOilTankObjectDAL();
            _spWaterTankDAL = new SinglePhaseWaterTankObjectDAL();
            _dpOilWaterTankDAL = new DualPhaseOilWaterTankReadingDAL();

            _tankRunTicketDAL = new RunTicketDAL();

            _digGasMeterDAL = new DigitalMeterGasReadingDAL();
            _digOilWaterMeterDAL = new DigitalMeterOilWaterReadingDAL();

            _lactMeterReadingDAL = new LACTMeterReadingDAL();
            _lactMeterTicketDAL = new MeterLACTTicketReadingDAL();

            _equipmentReadingDAL = new EquipmentReadingObjectDAL();

            _CustomStringRDAL = new CustomStringObjectDAL();
            _CustomDecimalRDAL = new CustomDecimalObjectDAL();
            _CustomIntRDAL = new CustomIntegerObjectDAL();
            _CustomDateTimeRDAL = new CustomDateObjectDAL();

            _CustomReadingDAL = new CustomReadingObjectDAL();
            
            MathKeyWords = new HashSet<string>();

            itfFEFactory = new FormulaEngineFactory();
            itfCompEngine = itfFEFactory.GetComputationEngine();
            itfValiEngine = itfFEFactory.GetValidationEngine();

            itfCompEngine.Options = NullHandlingOptions.LeaveAsIs;
            itfValiEngine.Options = NullHandlingOptions.ExcludeRecord;

            // GetMethods returns one entry per overload, plus the public methods inherited from
            // Object such as ToString. The set keeps each name once, so Abs with its many
            // overloads adds a single entry.
            var methods = typeof(Math).GetMethods().Select(x => x.Name);
            // Only fields are taken from the members, which gives Math's constants such as PI and
            // E.
            var fields = typeof(Math).GetMembers().Where(x => x.MemberType == MemberTypes.Field).Select(x => x.Name);

            foreach (var method in methods)
            {
                if (!MathKeyWords.Contains(method))
                {
                    MathKeyWords.Add(method);
                }
            }

            foreach (var field in fields)
            {
                if (!MathKeyWords.Contains(field))
                {
                    MathKeyWords.Add(field);
                }
            }

            // The set uses the default case-sensitive comparer, so "null", "and" and "or" match
            // only in lower case, and Math names match only in their exact casing.
            if (!MathKeyWords.Contains("null"))
            {
                MathKeyWords.Add("null");
            }

            if (!MathKeyWords.Contains("and"))
            {
                MathKeyWords.Add("and");
            }

            if (!MathKeyWords.Contains("or"))
            {
                MathKeyWords.Add("or");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the attributes impacted as a result of calculation given AttrInfo and Readings object
        /// </summary>
        /// <param name="attr">The attr.</param>
        /// <param name="currentReading">The current reading.</param>
        /// <param name="allAttrs">All attrs.</param>
        /// <param name="obtaroData"></param>
        /// <param name="objReadings"></param>
        /// <returns></returns>
        public List<AttributeInfo> CalculateCascadingFormulae(AttributeInfo attr,
                            object currentReading, List<AttributeInfo> allAttrs, IFDGData obtaroData, ReadingInfo objReadings, List<ReadingType> allRdngTypes, Boolean isFromOverwriteCF = false, Boolean isFromCarryforward = true, Boolean isFromAuto = false, StopObject sobj = null)
        {
            // A separate instance does the work, and creating it rebuilds the data-access objects,
            // the engines and the shared keyword set.
            var objFIOBL = new FormulaEngineIntegrationObjectBL();

            Stack<AttributeInfo> parAttrStack = new Stack<AttributeInfo>();

            // Gets one entry each time an attribute is reported as changed, so the same attribute
            // can appear more than once.
            List<AttributeInfo> computedAttrs = new List<AttributeInfo>();

            var defParentAttr = attr;
            // The attributes whose change led to each pushed attribute.
            Dictionary<AttributeInfo, HashSet<AttributeInfo>> causes = new Dictionary<AttributeInfo, HashSet<AttributeInfo>>() { { defParentAttr, new HashSet<AttributeInfo>() } };

            // Depth-first cascade: each attribute whose value changed is pushed back onto the
            // stack, so that attributes depending on it are recalculated in turn. An attribute
            // changed by its own change is not pushed again, so a cycle of formulas ends after
            // one round.
            parAttrStack.Push(defParentAttr);

            // Every pushed attribute has an entry in causes, so the causes[parAttr] lookups below
            // never miss. Example: A changes B and C, and B changes C. C is pushed from A with
            // causes {A}, then again from B with causes {A, B}, so C is recalculated twice. If B
            // also reports A, that is ignored because A is in causes[B].
            while (parAttrStack.Count > 0)
            {
                var parAttr = parAttrStack.Pop();

                bool isDependentAttr = objFIOBL.CheckIfDependentAttribute(parAttr, FormulaLocations.Calculation , allAttrs);

                if (isDependentAttr)
                {
                    var list = objFIOBL.CalculateDependentAttributes(
                                            currentReading, true,
                                            parAttr,
                                            obtaroData,
                                            objReadings,
                                            isFromCarryForward: isFromCarryforward,
                                            attrInfos: allAttrs,
                                            allRdngTypes: allRdngTypes,
                                            isFromOverwriteCF: isFromOverwriteCF,
                                            isFromAuto: isFromAuto,
                                            sobj: sobj);
                    if (list != null)
                    {
                        list.ForEach(x =>
                        {
                            // Names returned by CalculateDependentAttributes are matched
                            // case-insensitively against allAttrs. A name with no match is dropped
                            // and is neither recorded nor pushed.
                            var dependentAtr = allAttrs.FirstOrDefault(y => y.AttributeName.ToLower()
                            .Equals(x.ToLower()));
                            if (dependentAtr != null)
                            {
                                computedAttrs.Add(dependentAtr);
                                if (!causes[parAttr].Contains(dependentAtr))
                                {
                                    if (!causes.ContainsKey(dependentAtr))
                                        causes[dependentAtr] = new HashSet<AttributeInfo>();
                                    // The new causes are the parent's causes plus the parent
                                    // itself, so each attribute carries its whole chain of
                                    // ancestors. An existing entry is widened, never replaced.
                                    causes[dependentAtr].UnionWith(causes[parAttr]);
                                    causes[dependentAtr].Add(parAttr);
                                    parAttrStack.Push(dependentAtr);
                                }
                            }
                        });
                    }
                }
            }
            return computedAttrs;
        }

        /// <summary>
        /// Walks formatting formulas outward from attr. Each affected attribute with a non-blank
        /// FormattingFormula is evaluated once and acted on. It is then pushed, so the attributes
        /// it affects are checked next.
        /// </summary>
        public Tuple<bool, Dictionary<AttributeInfo, FormattingFormulaActionType>> GetInvalidOrValidAttrs(AttributeInfo attr, List<AttributeInfo> attrs,
            object rdng, IFDGData obtaroData, long objID, ReadingInfo objReadings, List<MetaData> metaList, bool IsCustom, StopObject sobj = null)
        {
            // Becomes true once any affected list is non-empty, even when every attribute in that
            // list was skipped.
            bool isEvaluated = false;

            var calculatedValidations = new Dictionary<AttributeInfo, FormattingFormulaActionType>();
            var objFIOBL = new FormulaEngineIntegrationObjectBL();

            Stack<AttributeInfo> parAttrStack = new Stack<AttributeInfo>();

            var defParentAttr = attr;
            parAttrStack.Push(defParentAttr);

            while (parAttrStack.Count > 0)
            {
                var parAttr = parAttrStack.Pop();

                var affectedList = objFIOBL.GetAffectedAttrsByFormattingFormula(parAttr, attrs);

                if (affectedList != null)
                {

                    if (affectedList.Count > 0)
                    {
                        isEvaluated = true;
                        foreach (AttributeInfo affectedAtr in affectedList)
                        {
                            // The key check on calculatedValidations limits each attribute to one
                            // evaluation, which is what ends a cycle of formatting formulas. attr
                            // itself is evaluated only if some formula reaches it.
                            if (!string.IsNullOrWhiteSpace(affectedAtr.FormattingFormula) && !calculatedValidations.ContainsKey(affectedAtr))
                            {
                                var actionType = objFIOBL.EvaluateFormattingFormula(rdng, affectedAtr, obtaroData, objID, objReadings, allAttrs: attrs, metaList: metaList, sobj: sobj);
                                // Any action whose enum name contains "clear", in any case,
                                // empties the attribute's value before the walk goes on. Formulas
                                // evaluated later are then given the cleared reading.
                                if (actionType.ToString().ToLower().Contains("clear"))
                                {
                                    ClearAttrValue(affectedAtr, rdng, objReadings, IsCustom);
                                }
                                calculatedValidations[affectedAtr] = actionType;
                                parAttrStack.Push(affectedAtr);
                            }
                        }
                    }
                }


            }
            return new Tuple<bool, Dictionary<AttributeInfo, FormattingFormulaActionType>>(isEvaluated, calculatedValidations);
        }

        /// <summary>
        /// Plain readings are cleared by setting the property named after the attribute to null.
        /// Custom readings keep their values in typed lists keyed by ReadingID and AttributeID, so
        /// the matching entry is found and its value set to null.
        /// </summary>
        private void ClearAttrValue(AttributeInfo affectedAtr, Object rdng, ReadingInfo objReadings, Boolean IsCustom)
        {
            if (!IsCustom)
            {
                ObjReflectionHelper.SetValueFromObject(rdng, affectedAtr.AttributeName, null);
            }
            else
            {
                // This is an unboxing cast, so it throws if the returned value is null or is not a
                // boxed long.
                long readingID = (long)ObjReflectionHelper.GetValueForProperty(rdng, "ReadingID");

                // Data types are compared case-insensitively. A type other than decimal, int,
                // nvarchar, datetime or bit leaves the value unchanged, and so does a missing list
                // entry.
                if (affectedAtr.AttributeDataType.ToLower().Equals("decimal"))
                {
                    var val = objReadings.CustomReadings.DecimalReadings.FirstOrDefault(x => (x.ReadingID == readingID) && (x.AttributeID == affectedAtr.AttributeID));
                    if (val != null)
                    {
                        val.Value = null;
                    }
                }
                else if (affectedAtr.AttributeDataType.ToLower().Equals("int"))
                {
                    var val = objReadings.CustomReadings.IntegerReadings.FirstOrDefault(x => (x.ReadingID == readingID) && (x.AttributeID == affectedAtr.AttributeID));
                    if (val != null)
                    {
                        val.Value = null;
                    }
                }
                else if (affectedAtr.AttributeDataType.ToLower().Equals("nvarchar"))
                {
                    var val = objReadings.CustomReadings.StringReadings.FirstOrDefault(x => (x.ReadingID == readingID) && (x.AttributeID == affectedAtr.AttributeID));
                    if (val != null)
                    {
                        val.VALUE = null;
                    }
                }
                else if (affectedAtr.AttributeDataType.ToLower().Equals("datetime"))
                {
                    var val = objReadings.CustomReadings.DateReadings.FirstOrDefault(x => (x.ReadingID == readingID) && (x.AttributeID == affectedAtr.AttributeID));
                    if (val != null)
                    {
                        val.Value = null;
                    }
                }
                else if (affectedAtr.AttributeDataType.ToLower().Equals("bit"))
                {
                    var val = objReadings.CustomReadings.BitReadings.FirstOrDefault(x => (x.ReadingID == readingID) && (x.AttributeID == affectedAtr.AttributeID));
                    if (val != null)
                    {
                        val.Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the calculated attributes whose formula text contains attrName. Brackets and
        /// parentheses are stripped and the rest is split on '.'. Example: [Other].[X] becomes
        /// Other.X, two parts, and is kept only if the second part is TankStrapping or the first
        /// contains the attribute's own entity name. [A]+[B] gives one part and [P].[Q]*[R].[S]
        /// gives three (P, Q*R, S), so both always pass.
        /// </summary>
        public List<AttributeInfo> GetDependentAttributes(List<AttributeInfo> allAttrs, string attrName)
        {
            List<AttributeInfo> dependentAttrs = new List<AttributeInfo>();
            foreach (AttributeInfo attr in allAttrs)
            {
                if(attr.IsCalculated.HasValue)
                {
                    if (attr.IsCalculated.Value == 1 && !String.IsNullOrWhiteSpace(attr.CalculationFormula))
                    {
                        //IF STATEMENT TO DISTINGUISH BETWEEN TANKSTRAPPING, Hence, to STOP getting confused over a 
                        //TankStrapping single operand formula with single Operand formula , as both will return a count of one.
                        String[] SplitOperands = Regex.Replace(attr.CalculationFormula, @"[\(\)\[\]]", string.Empty).Split('.');
                        if (SplitOperands.Count() != 2 || SplitOperands[1].Equals("TankStrapping", StringComparison.CurrentCultureIgnoreCase) || SplitOperands[0].ToLower().Contains(attr.AttributeEntityName.ToLower()))
                        {
                            // A plain, case-sensitive substring test, so attrName Oil also matches
                            // a formula that names only OilRate.
                            if (attr.CalculationFormula.Contains(attrName))
                            {
                                dependentAttrs.Add(attr);
                            }
                        }
                    }
                }
            }
            return dependentAttrs;
        }

        /// <summary>
        /// Recomputes the calculated attributes in AttrInfo's entity view that depend on it, and
        /// returns the names of those whose value changed. Null means no dependent attribute was
        /// found or the reading was missing. An empty list means dependents exist but none changed.
        /// </summary>
        public List<String> CalculateDependentAttributes(object ReadingObj, bool hasValue, AttributeInfo AttrInfo, IFDGData obtaroData, ReadingInfo fullReadings = null,
            bool isFromFill = false, bool isFromCarryForward = false, List<AttributeInfo> attrInfos = null, List<ReadingType> allRdngTypes = null, Boolean isFromOverwriteCF = false, Boolean isFromAuto = false, StopObject sobj = null, bool fromInterpolation = false)
        {
            // Both lookups throw if obtaroData.CalculationTypes has no "system" or "manual" entry or
            // its MetaDataID is null. A null reading or CalculationTypeID is treated as not
            // manual.
            var calcTypeIDSystem = obtaroData.CalculationTypes.FirstOrDefault(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID.Value;
            var calcTypeIDManual = obtaroData.CalculationTypes.FirstOrDefault(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID.Value;
            bool isManual = false;
            // The two IDs are compared as strings, so the reading's property and the metadata ID
            // need not share a numeric type.
            if (ReadingObj != null && String.Equals(ObjReflectionHelper.GetValueForProperty(ReadingObj, "CalculationTypeID")?.ToString(), calcTypeIDManual.ToString()))
            {
                isManual = true;
            }

            List<String> ValueChangedAttrs = new List<string>();
            
            // This check comes after the metadata lookups, so those lookups can still throw even
            // for a null reading.
            if (!hasValue || ReadingObj == null)
            {
                return null;
            }
            string ReadingName = AttrInfo.AttributeName;
            List<AttributeInfo> dependentAttrs = new List<AttributeInfo>();
            var AllAttrInfos = new List<AttributeInfo>();

            if (attrInfos != null)
            {
                // Only attributes of AttrInfo's entity view are considered. .Value throws for any
                // attribute whose EntityViewID is null.
                AllAttrInfos = attrInfos.Where(x => x.EntityViewID.Value == AttrInfo.EntityViewID.Value).ToList();
            }
            else
            {
                var attrInfoReq = new RequestContext() { ReadingTypeID = AttrInfo.ReadingTypeID, ReadingViewID = AttrInfo.EntityViewID };
                AllAttrInfos = _AttrInfoDAL.GetManyByReadingTypeID(attrInfoReq).ToList();

                // The loaded list also replaces attrInfos, so the per-attribute calculation below
                // receives the same attributes.
                attrInfos = AllAttrInfos.ToList();                
            }
            foreach (AttributeInfo attr in AllAttrInfos)
            {
                if(attr.IsCalculated.HasValue)
                {
                    if (attr.IsCalculated.Value == 1 && !String.IsNullOrWhiteSpace(attr.CalculationFormula))
                    {
                        //IF STATEMENT TO DISTINGUISH BETWEEN TANKSTRAPPING, Hence, to STOP getting confused over a 
                        //TankStrapping single operand formula with single Operand formula , as both will return a count of one.
                        String[] SplitOperands = Regex.Replace(attr.CalculationFormula, @"[\(\)\[\]]", string.Empty).Split('.');
                        // Same part-count rule as GetDependentAttributes, with one addition: any
                        // formula containing [reading].[ passes, whatever the part count.
                        if (SplitOperands.Count() != 2 || SplitOperands[1].Equals("TankStrapping", StringComparison.CurrentCultureIgnoreCase) || SplitOperands[0].ToLower().Contains(attr.AttributeEntityName.ToLower()) || attr.CalculationFormula.ToLower().Contains("[reading].["))
                        {
                            // Unlike GetDependentAttributes, the name must appear whole inside
                            // brackets, in any case: [oil] matches Oil, but [oilrate] does not. A
                            // formula containing [reading].[ is taken as dependent whatever
                            // attribute changed.
                            if (attr.CalculationFormula.ToLower().Contains("[" + ReadingName.ToLower() + "]"))
                            {
                                dependentAttrs.Add(attr);
                            }
                            else if (attr.CalculationFormula.ToLower().Contains("[reading].["))
                            {
                                dependentAttrs.Add(attr);
                            }
                        }
                    }
                }
            }

            // For a reading whose calculation type is manual, only attributes with IsDisabled
            // equal to 1 are recalculated.
            if (isManual)
            {
                dependentAttrs = dependentAttrs.Where(x => x.IsDisabled == 1).ToList();
            }

            //Remove Duplicate Attribute Infos
            dependentAttrs = CollectionUtils.DistinctBy(dependentAttrs, x => x.AttributeID).ToList();

            if (dependentAttrs != null && dependentAttrs.Count() > 0)
            {
                // The reading type is taken from the first dependent attribute and serves all of
                // them. It is found by EntityViewID in the passed list, or otherwise by
                // ReadingTypeID from the data layer. A missing ID becomes 0.
                var readingType = allRdngTypes != null ? allRdngTypes.FirstOrDefault(x => x.EntityViewID == (dependentAttrs.FirstOrDefault().EntityViewID ?? 0)) : _readingTypeDAL.GetReadingTypeByID(new RequestContext() { ReadingTypeID = dependentAttrs.FirstOrDefault().ReadingTypeID ?? 0 });
                // Custom reading types map to CustomReading. Other types have their EntityRealName
                // parsed as a ReadingObjectType, ignoring case.
                ReadingObjectType rdngObjTypeName = EnumUtils.ParseEnum<ReadingObjectType>(readingType.IsCustom == 1 ? ReadingObjectType.CustomReading.ToString() : readingType.EntityRealName, true);
                ObjectType objType = EnumUtils.ParseEnum<ObjectType>(readingType.ObjectTypeName, true);

                foreach (AttributeInfo dependentAttr in dependentAttrs)
                {
                    // The attribute that triggered the call is skipped, so a formula that names
                    // its own attribute is not recomputed here.
                    if (!AttrInfo.AttributeID.Equals(dependentAttr.AttributeID))
                    {
                        bool hasValueChanged =
                            _CalculateDependentAttributes<dynamic>(
                            ReadingObj,
                            dependentAttr,
                            rdngObjTypeName,
                            objType,
                            fullReadings,
                            readingType,
                            obtaroData,
                            isFromFill: isFromFill,
                            isFromCarryforward: isFromCarryForward,
                            attrInfos: attrInfos,
                            isFromOverwriteCF: isFromOverwriteCF,
                            isFromAutoCF: isFromAuto,
                            sobj: sobj,
                            fromInterpolation: fromInterpolation
                            );
                        if (hasValueChanged)
                        {
                            ValueChangedAttrs.Add(dependentAttr.AttributeName);
                        }
                    }
                }
                return ValueChangedAttrs;
            }

            return null;
        }

        
        #endregion

    }
}
