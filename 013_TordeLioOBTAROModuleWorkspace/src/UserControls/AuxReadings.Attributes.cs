/*
 * Picks, for one entity and view, which reading attributes the AuxReadings control shows, and
 * stores the result in a dictionary obtained through AttachedProperties and keyed by entity ID and
 * view ID. The object type selects which attribute list of the ReadingInfo is read. The reading
 * type selects an entity class whose public property names, found by reflection, each attribute is
 * tested against through CanShowAttr. In custom mode that filtered list is replaced by the
 * attributes whose entity name equals the reading type, deduplicated and ordered by sequence. A
 * call for a pair that is already stored returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using ObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType;
using static TordeLio.OBTARO.Common.Utils.Enumerations;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interação lógica para AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : UserControl
    {
        /// <summary>
        /// Função para Fill attributes de objetos.
        /// </summary>
        /// <param name="objType">Tipo do Objeto</param>
        /// <param name="rdType">Tipo de medição</param>
        /// <param name="entityID">ID do Objeto</param>
        /// <param name="viewID">ID da Visão</param>
        /// <param name="readingsInfo">Leitura</param>
        /// <param name="isCustom">Verdadeira se relatório é o Customizado</param>
        private void FillAttributesForReadings(string objType, string rdType, long entityID, long viewID, ReadingInfo readingsInfo, bool isCustom = false)
        {
            // The lookup dictionary is read through an attached property of this control; the
            // entry written at the end of the method goes into the dictionary returned here.
            Dictionary<Tuple<long, long>, List<AttributeInfo>> attrsForRedingTypes = AttachedProperties.GetAttrsForRedingTypes(this);

            // The key holds only the entity ID and view ID, not the object type, reading type or
            // isCustom. A second call for the same pair with another rdType therefore still hits
            // the early return below.
            var pair = new Tuple<long, long>(entityID, viewID);
            if (attrsForRedingTypes.ContainsKey(pair))
            {
                // The pair is already present, either computed or, for wells, holding the
                // placeholder set below, so nothing is rebuilt.
                return;
            }

            // Collects the attributes to show; this list is what gets stored at the end, even when
            // the work below throws part way through.
            var attributes = new List<AttributeInfo>();
            // Any exception from here on is swallowed, and the attributes gathered until then are
            // still stored for the pair like a normal result.
            try
            {
                List<AttributeInfo> orgAttributes;
                // Object and reading types are compared with enum names ignoring case, using the
                // current culture, so "rest_well" matches REST_WELL.
                if (objType.Equals(ObjectType.REST_WELL.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Marks the pair as present with a null value before the well list is read, so
                    // a lookup of this pair while the method runs already returns early. The value
                    // is overwritten at the end.
                    attrsForRedingTypes[pair] = null;
                    // For a well object, any rdType other than the well reading type leaves the
                    // list empty unless isCustom rebuilds it below.
                    orgAttributes = readingsInfo.WellLists.AttributeInfos;
                    if (rdType.Equals(ReadingObjectType.REST_WELL.ToString(),StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Reflection gives the public property names of the reading class that
                        // each attribute is tested against.
                        List<string> propertyNames = typeof(WellReading).GetProperties().Select(a => a.Name).ToList();
                        // True when any attribute in the well list is named Downtime in any case;
                        // the flag is passed to every CanShowAttr test.
                        var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            // Exists stops at the first property name for which CanShowAttr
                            // returns true, so each attribute is added at most once and in the
                            // order of the source list.
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                }
                else if (objType.Equals(ObjectType.REST_TANK.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Tanks read from the tank list, and each of the first three reading types
                    // maps to its own reading class.
                    orgAttributes = readingsInfo.TankLists.AttributeInfos;
                    if (rdType.Equals(ReadingObjectType.SINGLE_PHASE_OIL.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        var isdowntimePresent =
                            orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                        List<string> propertyNames = typeof(SinglePhaseOilTankReading).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (rdType.Equals(ReadingObjectType.SINGLE_PHASE_WATER.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(SinglePhaseWaterTankReading).GetProperties().Select(a => a.Name).ToList();
                        var isdowntimePresent =
                            orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (rdType.Equals(ReadingObjectType.TANK_RUN_TICKET.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                        List<string> propertyNames = typeof(TankRunTicket).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (!isCustom)
                    {
                        // Any other tank reading type falls back to the dual-phase oil and water
                        // reading class, but only outside custom mode; in custom mode the list is
                        // rebuilt below in any case.
                        List<string> propertyNames = typeof(DualPhaseOilWaterTankReading).GetProperties().Select(a => a.Name).ToList();
                        var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                }
                else if (objType.Equals(ObjectType.REST_METER.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Meters compute the Downtime flag once for all four reading types. A reading
                    // type outside these four leaves the list empty outside custom mode.
                    orgAttributes = readingsInfo.MeterLists.AttributeInfos;
                    var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));

                    if (rdType.Equals(ReadingObjectType.GAS_LACT.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(LactMeterReading).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (rdType.Equals(ReadingObjectType.DIGITAL_METER_GAS.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(DigitalMeterGasReading).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (rdType.Equals(ReadingObjectType.DIGITAL_METER_OIL.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(DigitalMeterOilWaterReading).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                    else if (rdType.Equals(ReadingObjectType.OIL_LACT_RUN_TICKET.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(MeterLactTicket).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                }
                else
                {
                    // Every object type that is neither well, tank nor meter is treated as
                    // equipment, and only the EQUIPMENT reading type yields attributes here.
                    orgAttributes = readingsInfo.EquipmentLists.AttributeInfos;
                    var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                    if (rdType.Equals(ReadingObjectType.EQUIPMENT.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        List<string> propertyNames = typeof(EquipmentReading).GetProperties().Select(a => a.Name).ToList();
                        foreach (AttributeInfo attribute in orgAttributes)
                        {
                            if (propertyNames.Exists(a => CanShowAttr(attribute.AttributeName, a, isdowntimePresent)))
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                }

                // Custom mode replaces the result entirely: the type-specific filtering above is
                // thrown away, and only orgAttributes, chosen by object type, is reused.
                if (isCustom)
                {
                    attributes = new List<AttributeInfo>();
                    // Keeps attributes whose entity name equals rdType, keeps the first row of
                    // each AttributeID and EntityViewID pair, then sorts by Sequence. For example,
                    // rows (ID 5, view 2, seq 3), (ID 5, view 2, seq 9) and (ID 7, view 2, seq 1)
                    // become ID 7, then ID 5 with seq 3.
                    orgAttributes = (from a in orgAttributes
                                         where a.AttributeEntityName.Equals(rdType, StringComparison.CurrentCultureIgnoreCase)
                                         group a by new { a.AttributeID, a.EntityViewID }
                                             into b
                                             select b.First()
                                                 into c
                                                 orderby c.Sequence
                                                 select c).ToList();
                    // The Downtime flag is recomputed on the filtered list, so it reflects only
                    // the attributes of this reading type.
                    var isdowntimePresent =
                        orgAttributes.Any(x => x.AttributeName.Equals("Downtime", StringComparison.CurrentCultureIgnoreCase));
                    foreach (AttributeInfo dec in orgAttributes)
                    {
                        // A reading type whose lowercase name contains "downtime" keeps every
                        // filtered attribute. Otherwise CanShowAttr tests each attribute against
                        // its own name instead of a reflected property name.
                        if (rdType.ToLower().Contains("downtime") || CanShowAttr(dec.AttributeName, dec.AttributeName, isdowntimePresent))
                        {
                            attributes.Add(dec);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Written in every case, including after a swallowed exception, and for wells it
            // replaces the null placeholder set earlier.
            attrsForRedingTypes[pair] = attributes;
        }

    }
}
