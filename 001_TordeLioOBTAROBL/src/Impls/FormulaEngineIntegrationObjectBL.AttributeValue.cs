/*
 * Resolves the value that one operand name in a calculation formula stands for, given one reading
 * object and the metadata loaded with it. A few name patterns are answered at once: reading core
 * fields come straight from the reading object by reflection, and well, tank, equipment or meter
 * prefixes go to object-level metadata when a stop object is supplied. Other names are split on
 * underscores into an entity part and an optional property part, and the reading type is found.
 * The value then comes from a hidden attribute's default, a core reading property, a custom
 * reading row, a tank strapping conversion, a picklist name lookup or another entity's attribute.
 * The method shares class fields with the rest of the partial class: the operand regexes, the tank
 * identifier strings and the DAL instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Utils;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Common.Requests;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Returns null when no reading type matches, or when a cross-entity name has no matching
        /// reading type. Picklist names never come back null; unresolved ones come back as an empty
        /// string. When isFromValidation is set and the operand is the attribute being validated,
        /// cellValue is used instead of the stored reading.
        /// </summary>
        private object _GetAttributeValue(
            object ReadingObj,
            string FormattedAttributeName,
            AttributeInfo AttrInfo,
            ReadingInfo fullReadings,
            AppLevelData.IFDGData obtaroData,
            string calcFormula,
            ReadingType otherReadingType = null,
            bool isFromValidation = false,
            object cellValue = null,
            List<AttributeInfo> allAttrs = null,
            List<MetaData> metaList = null,
            StopObject sobj = null)
        {
            /*SINGLE ENTITY FORMULAS*/
            /*Core entities*/
            if (FormattedAttributeName.ToLower().Contains("reading_readingdate") ||
                FormattedAttributeName.ToLower().Contains("reading_readingtime") ||
                FormattedAttributeName.ToLower().Contains("reading_readingnumber") ||
                FormattedAttributeName.ToLower().Contains("reading_comments"))
            {
                // Takes the second underscore segment with its original casing as the property
                // name, so "Reading_ReadingDate" reads ReadingDate. The Contains tests ignore case
                // but the reflection lookup gets the name as written.
                string corePropName = FormattedAttributeName.Split('_')[1];
                return ObjReflectionHelper.GetValueForProperty(ReadingObj, corePropName); ;
            }

            // This shortcut applies only when a stop object is passed; without one these names
            // fall through to the generic parsing below.
            if ((FormattedAttributeName.ToLower().StartsWith("well_") ||
                FormattedAttributeName.ToLower().StartsWith("tank_") ||
                FormattedAttributeName.ToLower().StartsWith("equipment_") ||
                FormattedAttributeName.ToLower().StartsWith("meter_")) && sobj != null)
            {
                // The name is lower-cased before splitting, so both the entity and level segments
                // reach GetObjLevelMetadataValue in lower case.
                string[] splitVal = FormattedAttributeName.ToLower().Split('_');

                string entityNm = splitVal[1];

                // Level is the optional third segment: "Well_X_Y" gives entity "x" and level "y",
                // while "Well_X" gives level "".
                string level = splitVal.Length > 2 ? splitVal[2] : "";

                return this.GetObjLevelMetadataValue(sobj, entityNm, level);
            }

            new AttributeInfoDAL();

            //Extracts out the entity name and property name from the attribute name
            string[] PropParts = FormattedAttributeName.Split(StringUtils.UnderScoreStr.ToCharArray());

            //Added for validator -- It is a two operand case
            bool isTwoOperand = false;
            // Two-operand mode is on when twoOperandPartRegex finds at least one match in the
            // formula, and it shifts which name segments are read below.
            if (!string.IsNullOrEmpty(calcFormula.Trim()))
            {
                var oper1 = oneOperandPartRegex.Matches(calcFormula);
                var opers = twoOperandPartRegex.Matches(calcFormula);
                isTwoOperand = opers.Count != 0;
            }

            // Single-operand "Tank_Level" gives entity "Tank". Two-operand "A_B_C" gives entity
            // "B", because the first segment is skipped.
            string EntityName =
                isTwoOperand ?
                    (
                    PropParts[1].Trim()
                    ) :
                    (PropParts.FirstOrDefault().Trim());

            // The property is the last segment, but only when there is one past the entity.
            // "Tank_Level" gives "Level" and "Tank" gives "". In two-operand mode "A_B" gives ""
            // and "A_B_C" gives "C".
            string PropName = ((!isTwoOperand && PropParts.Count() > 1) || (isTwoOperand && PropParts.Count() > 2)) ? PropParts[PropParts.Count() - 1] : string.Empty;


            object returnValue = null;
            ReadingType ReadingTypeMeta = null;

            // A caller-supplied reading type takes precedence over the lookup by the attribute's
            // reading type and view.
            if (otherReadingType != null)
            {
                ReadingTypeMeta = otherReadingType;
            }
            else
            {
                // Narrows the reading types to those with the attribute's ReadingTypeID, then
                // takes the first one in the attribute's view.
                var entities = obtaroData.ReadingTypes.Where(x => x.EntityID.Value.Equals(AttrInfo.ReadingTypeID.Value)).ToList();
                if (entities != null)
                    ReadingTypeMeta = entities.FirstOrDefault(x => x.EntityViewID.Value.Equals(AttrInfo.EntityViewID.Value));
            }

            //No Reading Type found -- return null
            if (ReadingTypeMeta == null)
                return returnValue;

            // Finds the selected attribute in the same view whose name equals the entity part,
            // ignoring case. The core path below uses it only to choose an empty-string fallback.
            AttributeInfo attrObj = null;
            if (allAttrs != null)
                attrObj = allAttrs.FirstOrDefault(x => ((x.IsSelected.Value.Equals((long)OBTARO.Common.Utils.Enumerations.YesNo.Yes)) && (x.EntityViewID.Value == AttrInfo.EntityViewID.Value)) && x.AttributeName.ToLower().Equals(EntityName.ToLower()));

            //No Property name exists -- Core property
            if (string.IsNullOrEmpty(PropName))
            {
                if (allAttrs != null)
                {
                    // A selected, hidden attribute with a non-blank default is a constant: its
                    // default is returned, converted according to AttributeDataType.
                    AttributeInfo defaultAttrObj = allAttrs.FirstOrDefault(x => x.EntityViewID.Equals(AttrInfo.EntityViewID) && x.AttributeName.ToLower().Equals(EntityName.ToLower()) && (x.IsHidden == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes && !string.IsNullOrWhiteSpace(x.DefaultValue)) && (x.IsSelected == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes));
                    if (defaultAttrObj != null)
                    {
                        // Decimals come back as double, int and bit as Int64, and datetime as
                        // DateTime. A default that does not parse for its type throws here.
                        // Unlisted types fall through to the reading lookup.
                        if (defaultAttrObj.AttributeDataType.ToLower().Equals("decimal"))
                        {
                            return Convert.ToDouble(defaultAttrObj.DefaultValue);
                        }
                        if (defaultAttrObj.AttributeDataType.ToLower().Equals("int"))
                        {
                            return Convert.ToInt64(defaultAttrObj.DefaultValue);
                        }
                        if (defaultAttrObj.AttributeDataType.ToLower().Equals("nvarchar"))
                        {
                            return defaultAttrObj.DefaultValue;
                        }
                        if (defaultAttrObj.AttributeDataType.ToLower().Equals("bit"))
                        {
                            return Convert.ToInt64(defaultAttrObj.DefaultValue);
                        }
                        if (defaultAttrObj.AttributeDataType.ToLower().Equals("datetime"))
                        {
                            return Convert.ToDateTime(defaultAttrObj.DefaultValue);
                        }
                    }
                }
                //If not custom
                if (ReadingTypeMeta.IsCustom.HasValue && ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.No)
                {
                    if (isFromValidation && FormattedAttributeName.ToLower().Equals(AttrInfo.AttributeName.ToLower()))
                        returnValue = cellValue;
                    else
                    {
                        returnValue = ObjReflectionHelper.GetValueForProperty(ReadingObj, EntityName);
                        // A null from a string-typed attribute becomes an empty string, so text
                        // operands do not yield null.
                        returnValue = (attrObj != null && returnValue == null && (attrObj.AttributeTypeName.Equals("varchar") || attrObj.AttributeTypeName.Equals("string"))) ? string.Empty : returnValue;
                    }
                }
                else
                {
                    if (isFromValidation && FormattedAttributeName.ToLower().Equals(AttrInfo.AttributeName.ToLower()))
                        returnValue = cellValue;
                    else
                        returnValue = this._GetCustomAttributeValue(ReadingObj, AttrInfo, ReadingTypeMeta, EntityName, PropName, fullReadings, allAttrs);
                }
            }
            else
            {
                /* Tank Stapping Code */
                if (PropName.Equals(_TankStrappingIdentifier, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Stays 0 when the reading type's IsCustom flag has no value, and the stop
                    // object lookups below then use ID 0.
                    int iStopObjID = 0;

                    if (ReadingTypeMeta.IsCustom.HasValue)
                    {
                        if (ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes)
                        {
                            // Custom readings carry the stop object ID directly. Core readings
                            // expose the tank through the property named by _TankIDStr.
                            iStopObjID = int.Parse(ObjReflectionHelper.GetValueForProperty(ReadingObj, "StopObjectID").ToString());
                        }
                        else
                        {
                            iStopObjID = int.Parse(ObjReflectionHelper.GetValueForProperty(ReadingObj, _TankIDStr).ToString());
                        }
                    }

                    // The cast requires ReadingDate to hold a DateTime. A default MinValue means
                    // the date is unset, so TicketDate is used instead.
                    DateTime readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingDate");

                    if (readingDate.CompareTo(DateTime.MinValue) == 0)
                    {
                        readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(ReadingObj, "TicketDate");
                    }

                    List<TankStrapping> lTnkStrps = new List<TankStrapping>();
                    // Without preloaded strappings, the tables are loaded through the stop
                    // object's TankStrappingID, with -1 when it has none, and its route ID.
                    if (fullReadings == null || fullReadings.TankLists.TankStrappings == null || fullReadings.TankLists.TankStrappings.Count == 0)
                    {
                        long? tankStrappingId = this._stopObjDAL.GetManyByObjectID(new RequestContext() { StopObjectID = iStopObjID }).FirstOrDefault().TankStrappingID;
                        var strappingID = this._stopObjDAL.GetRouteID(iStopObjID);
                        lTnkStrps = this._tankStrappingDAL.GetManyByStrappingID(new RequestContext() { TankStrappingID = tankStrappingId.HasValue ? tankStrappingId.Value : -1, RouteID = strappingID }).ToList();

                        // Keeps rows in effect on the reading's day, comparing dates only. A row
                        // effective from day 1 to day 10 includes a reading at any time on day 10.
                        // A row with no end date applies from its start onward.
                        lTnkStrps = lTnkStrps.Where(ts => (ts.EffectiveTo.HasValue && (ts.EffectiveFrom.Value.Date <= readingDate.Date && ts.EffectiveTo.Value.Date >= readingDate.Date))
                            || (!ts.EffectiveTo.HasValue && ts.EffectiveFrom.Value.Date <= readingDate.Date)).ToList();
                    }
                    else
                    {
                        // Applies the same effective-date filter to the strappings already in the
                        // full reading set.
                        lTnkStrps = fullReadings.TankLists.TankStrappings.Where(ts => (ts.EffectiveTo.HasValue && (ts.EffectiveFrom.Value.Date <= readingDate.Date && ts.EffectiveTo.Value.Date >= readingDate.Date))
                            || (!ts.EffectiveTo.HasValue && ts.EffectiveFrom.Value.Date <= readingDate.Date)).ToList();
                    }

                    // Unlike the earlier lookup, this matches by name alone, without checking view
                    // or selection. Selection and hidden state are checked next.
                    AttributeInfo tankAttrObj = allAttrs?.FirstOrDefault(x => x.AttributeName.ToLower().Equals(EntityName.ToLower()));
                    if (tankAttrObj != null && tankAttrObj.IsSelected == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes && tankAttrObj.IsHidden == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes && !string.IsNullOrWhiteSpace(tankAttrObj.DefaultValue))
                    {
                        // A hidden default stands in for the measured level, and it is still
                        // converted through the strapping table below.
                        returnValue = Convert.ToDouble(tankAttrObj.DefaultValue);
                    }
                    else
                    {
                        if (ReadingTypeMeta.IsCustom.HasValue && ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes)
                        {
                            long rdngID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingID");

                            if (tankAttrObj != null && fullReadings != null && fullReadings.CustomReadings != null && fullReadings.CustomReadings.DecimalReadings != null)
                            {
                                // A custom level is the decimal reading row with this reading's ID
                                // and the tank attribute's ID. A missing row or null value leaves
                                // the result null.
                                var tnkValue = fullReadings.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == rdngID && x.AttributeID.Value == tankAttrObj.AttributeID.Value);
                                if (tnkValue != null)
                                    if (tnkValue.Value.HasValue)
                                        returnValue = (decimal)tnkValue.Value.Value;
                            }
                        }

                        // When IsCustom has no value, neither branch runs, the level stays null
                        // and no strapping conversion happens.
                        if (ReadingTypeMeta.IsCustom.HasValue && ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.No)
                        {
                            returnValue = ObjReflectionHelper.GetValueForProperty(ReadingObj, EntityName);
                        }
                    }

                    if (returnValue != null)
                    {
                        // Converts the raw level through the filtered strapping rows. A null level
                        // skips the conversion, and null is returned.
                        returnValue = BLUtils.GetTankStrappingValue(Convert.ToDecimal(returnValue), lTnkStrps);
                    }

                    /* Multi-Purchaser Feature Added Start */
                }
                else if (PropName.ToLower().Equals("name"))
                {
                    // Overwrites the earlier attrObj with a name-only match for picklist
                    // resolution.
                    attrObj = allAttrs?.FirstOrDefault(x => x.AttributeName.ToLower().Equals(EntityName.ToLower()));

                    // Starts at -1, so a picklist with no stored value is still looked up, as ID
                    // -1, and normally resolves to an empty string.
                    var picklistVal = (object)-1;
                    if (attrObj != null && attrObj.IsSelected == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes && attrObj.IsHidden == (long)OBTARO.Common.Utils.Enumerations.YesNo.Yes && !string.IsNullOrWhiteSpace(attrObj.DefaultValue))
                    {
                        picklistVal = Convert.ToInt64(attrObj.DefaultValue);
                    }
                    else if (ReadingTypeMeta.IsCustom.HasValue && ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.No)
                    {
                        // For core reading types the picklist ID is the entity-named property of
                        // the reading, or the edited cell during validation.
                        if (isFromValidation && EntityName.ToLower().Equals(AttrInfo.AttributeName.ToLower()))
                            picklistVal = cellValue;
                        else
                            picklistVal = ObjReflectionHelper.GetValueForProperty(ReadingObj, EntityName);
                    }
                    else
                    {
                        if (isFromValidation && EntityName.ToLower().Equals(AttrInfo.AttributeName.ToLower()))
                            picklistVal = cellValue;
                        else
                        {
                            long rdngID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingID");

                            if (attrObj != null && fullReadings != null && fullReadings.CustomReadings != null && fullReadings.CustomReadings.IntegerReadings != null)
                            {
                                // For custom reading types the ID comes from the integer reading
                                // row with this reading's ID and the attribute's ID.
                                var picklistValT = fullReadings.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == rdngID && x.AttributeID.Value == attrObj.AttributeID.Value);
                                if (picklistValT != null)
                                    if (picklistValT.Value != null)
                                        picklistVal = picklistValT.Value.Value;
                            }
                        }
                    }
                    // Can be null only when reflection or the cell value gives null. In that case
                    // no lookup happens and the result becomes an empty string.
                    if (picklistVal != null)
                    {
                        if (metaList != null)
                        {
                            // long.Parse requires the picklist value to print as an integer, and a
                            // non-numeric cell value throws here.
                            var mdata = metaList.FirstOrDefault(x => x.MetaDataID == long.Parse(picklistVal.ToString()));
                            if (mdata != null)
                                returnValue = mdata.MetaDataName.ToLower().Replace(" ", "");
                        }
                        else
                        {
                            // Without a preloaded metadata list, names are read through a new
                            // MetaDataDAL on each call.
                            MetaDataDAL mDAL = new MetaDataDAL();
                            if (ReadingTypeMeta.IsCustom != null && ReadingTypeMeta.IsCustom.Value == (long)OBTARO.Common.Utils.Enumerations.YesNo.No)
                            {
                                // On these two ticket types, purchaser and transporter IDs refer
                                // to their own tables rather than to generic metadata.
                                if (ReadingTypeMeta.EntityRealName.ToLower().Equals("tankrunticket") || ReadingTypeMeta.EntityRealName.ToLower().Equals("meterlactticket"))
                                {
                                    if (EntityName.ToLower().Equals("purchaserid") || EntityName.ToLower().Equals("transporterid"))
                                    {
                                        if (EntityName.ToLower().Equals("purchaserid"))
                                        {
                                            var pDet = mDAL.GetPurchasers().FirstOrDefault(x => x.PurchaserID.Value == long.Parse(picklistVal.ToString()));
                                            if (pDet != null)
                                                returnValue = pDet.PurchaserName.ToLower().Replace(" ", "");
                                        }
                                        else if (EntityName.ToLower().Equals("transporterid"))
                                        {
                                            var tDet = mDAL.GetTransporters().FirstOrDefault(x => x.TransporterID.Value == long.Parse(picklistVal.ToString()));
                                            if (tDet != null)
                                                returnValue = tDet.TransporterName.ToLower().Replace(" ", "");
                                        }
                                    }
                                    else
                                    {
                                        var mdata = mDAL.GetMetadaByID(long.Parse(picklistVal.ToString()));
                                        if (mdata != null)
                                            returnValue = mdata.MetaDataName.ToLower().Replace(" ", "");
                                    }
                                }
                                else
                                {
                                    // Other core entity types resolve the ID through generic
                                    // metadata.
                                    var mdata = mDAL.GetMetadaByID(long.Parse(picklistVal.ToString()));
                                    if (mdata != null)
                                        returnValue = mdata.MetaDataName.ToLower().Replace(" ", "");
                                }
                            }
                            else
                            {
                                // Custom reading types resolve the ID through generic metadata.
                                var mdata = mDAL.GetMetadaByID(long.Parse(picklistVal.ToString()));
                                if (mdata != null)
                                    returnValue = mdata.MetaDataName.ToLower().Replace(" ", "");
                            }
                        }
                    }

                    // An empty string is returned for unresolved picklist names, so callers always
                    // get a string in this branch.
                    if (returnValue == null)
                        returnValue = string.Empty;
                    /* Multi-Purchaser Feature Added End */
                }
                else
                {
                    //Attribute belongs to different entity

                    //Check entityname and attribute in same template and is it core attribute
                    EnumUtils.ParseEnum<OBTARO.Common.Utils.Enumerations.ObjectType>(EntityName, true);

                    // The entity part is treated as another reading type's real name, matched
                    // without regard to case. An unknown name returns null.
                    var ltc = obtaroData.ReadingTypes.Where(x => string.Equals(x.EntityRealName, EntityName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (ltc == null)
                        return null;

                    //Checks for the corresponding entity value from the reading entity assuming that the same reading type is selected from both the fetch entities
                    if (ltc.IsCustom != null && ltc.IsCustom.Value == 0)
                    {
                        //Checks if the Entity type is same as the calling entity to obtain the reading value from the objRD instead from readingManager
                        //Ex: Run Ticket template calls to Run Ticket Batch
                        if (ltc.EntityRealName.Equals(AttrInfo.AttributeEntityName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // When the operand's entity is the same as the calling attribute's
                            // entity, the property is read straight from the reading object. No
                            // attribute metadata is needed.
                            returnValue = ObjReflectionHelper.GetValueForProperty(ReadingObj, PropName);
                        }
                        else
                        {
                            AttributeInfo attrObj2 = null;

                            // Without a preloaded attribute list the attribute is fetched by
                            // property name; with one it is matched by property name as well.
                            if (allAttrs == null)
                                attrObj2 = this._AttrInfoDAL.GetManyByReadingTypeID(new RequestContext { ReadingTypeID = ReadingTypeMeta.EntityID, ReadingViewID = AttrInfo.EntityViewID }).Where(x => x.AttributeName == PropName).FirstOrDefault();
                            else
                                attrObj2 = allAttrs.FirstOrDefault(x => (x.ReadingTypeID == ReadingTypeMeta.EntityID && (x.EntityViewID == AttrInfo.EntityViewID)) && x.AttributeName.ToLower() == PropName.ToLower());

                            // The DAL path matches the property name with exact case, while the
                            // list path ignores case and also requires the same reading type and
                            // view. attrObj2 may be null when neither finds a match, and it is
                            // passed on as is.
                            returnValue = this._GetCoreAttributeValue(ReadingObj, attrObj2, ReadingTypeMeta, fullReadings);
                        }
                    }
                    else
                    {
                        //Attribute result - after getting the attribute, need to get its value.
                        returnValue = this._GetCustomAttributeValue(ReadingObj, AttrInfo, ReadingTypeMeta, EntityName, PropName, fullReadings, allAttrs);
                    }
                }
            }
            // Holds whichever branch's result was set; paths that set nothing return null.
            return returnValue;
        }
    }
}
