/*
 * Holds small business-layer helpers. Two methods convert between liquid height and volume using
 * strapping bands, each with a height range and a volume per inch. Other classes hold metadata
 * loaded once per process by static constructors and map data input methods to color codes. The
 * rest are a DAL pass-through for sibling attribute lookup and a static global data holder.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Impls;

namespace TordeLio.OBTARO.BL.Utils
{
    public static class BLUtils
    {
        /// <summary>
        /// Bands are sorted by ToHeight and filled from the bottom. For example, with bands 0–10 at
        /// 2 per inch and 10–20 at 3 per inch, a height of 15 gives 10×2 + (15−10)×3 = 35. A height
        /// above every band gives the full total, and a height of zero or less gives 0.
        /// </summary>
        public static decimal GetTankStrappingValue(decimal Value, List<TankStrapping> TankStrappingMeta)
        {
            decimal dsvValue = 0;
            var TankStrappingList = TankStrappingMeta.Select(x => new { ToHeight = Convert.ToDecimal(x.ToHeight), FromHeight = Convert.ToDecimal(x.FromHeight), VolumePerInch = Convert.ToDecimal(x.VolumePerInch) }).OrderBy(x => x.ToHeight).ToList();
            TankStrappingMeta = null;
            for (int count = 0; count < TankStrappingList.Count() && Value > 0; count++)
            {
                if (Value > TankStrappingList[count].ToHeight)
                {
                    dsvValue = dsvValue + ((TankStrappingList[count].ToHeight - TankStrappingList[count].FromHeight) * TankStrappingList[count].VolumePerInch);
                }
                else if (Value <= TankStrappingList[count].ToHeight)
                {
                    dsvValue = dsvValue + ((Value - TankStrappingList[count].FromHeight) * TankStrappingList[count].VolumePerInch);
                    // Setting count to the list length ends the loop once the band containing the
                    // height has been counted.
                    count = TankStrappingList.Count();
                }
            }
            return dsvValue;
       }

        /// <summary>
        /// This is the inverse of GetTankStrappingValue. With the same bands, a volume of 35 uses
        /// all 20 of the first band and leaves 15, then 15/3 = 5 inches, for a height of 15. A
        /// volume beyond the total capacity returns the total height.
        /// </summary>
        public static decimal GetHeightByVolume(decimal Value, List<TankStrapping> TankStrappingMeta)
        {
            decimal dsvValue = 0;
            var TankStrappingList = TankStrappingMeta.Select(x => new { ToHeight = Convert.ToDecimal(x.ToHeight), FromHeight = Convert.ToDecimal(x.FromHeight), VolumePerInch = Convert.ToDecimal(x.VolumePerInch) }).OrderBy(x => x.ToHeight).ToList();
            TankStrappingMeta = null;
            for (int count = 0; count < TankStrappingList.Count() && Value > 0; count++)
            {
                decimal capacity = (TankStrappingList[count].ToHeight - TankStrappingList[count].FromHeight) * TankStrappingList[count].VolumePerInch;
                // A band with a zero volume rate has zero capacity, so it takes the else branch;
                // it adds its height without dividing.
                if (Value < capacity)
                {
                    dsvValue = dsvValue + (Value / TankStrappingList[count].VolumePerInch);
                    break;
                }
                else
                {
                    dsvValue = dsvValue + (TankStrappingList[count].ToHeight - TankStrappingList[count].FromHeight);
                    Value = Value - capacity;
                }
            }
            return dsvValue;
        }
    }

    public class ColorCodeUtils
    {
        public static IEnumerable<MetaData> DataInputMeta;
        /// <summary>
        /// Runs once, on first use of the class, and blocks until the "DataInputMethod" metadata
        /// has loaded.
        /// </summary>
        static ColorCodeUtils()
        {      
            MetaDataBL mdbl = new MetaDataBL();
            DataInputMeta = mdbl.GetMetadaForAType("DataInputMethod").Result;
        }
        /// <summary>
        /// The method name is matched without regard to case and mapped to a fixed code. Null, an
        /// unknown ID or any other name gives 1.
        /// </summary>
        public static long GetColorCodeFromDataInputMethod(object dataInpMethID)
        {
            if (dataInpMethID != null)
            {
                // The argument must be a boxed long (or long?), because any other boxed type makes
                // this unboxing cast throw.
                if (((long?)dataInpMethID).HasValue)
                {
                    MetaData mtUniRdngSrc = DataInputMeta.FirstOrDefault(a => (a.MetaDataID.Value == (long)dataInpMethID));  
                    if (null != mtUniRdngSrc)
                    {
                        string mtUniRdngSrcValue = mtUniRdngSrc.MetaDataName;
                        if (mtUniRdngSrcValue.Equals("Manual", StringComparison.CurrentCultureIgnoreCase)) return 1L;
                        else if (mtUniRdngSrcValue.Equals("CarryForward", StringComparison.CurrentCultureIgnoreCase)) return 5L;
                        else if (mtUniRdngSrcValue.Equals("SCADA", StringComparison.CurrentCultureIgnoreCase)) return 6L;
                        else if (mtUniRdngSrcValue.Equals("Interpolate", StringComparison.CurrentCultureIgnoreCase)) return 7L;
                        else return 1L;
                    }
                }
            }
            return 1L;
        }
    }
    public class CalcTypeUtils
    {
        public static IEnumerable<MetaData> CalcTypeMeta;
        /// <summary>
        /// Loads the "CalculationType" metadata once, on first use of the class, and blocks until
        /// it is available.
        /// </summary>
        static CalcTypeUtils()
        {
            
            MetaDataBL mdbl = new MetaDataBL();
            CalcTypeMeta = mdbl.GetMetadaForAType("CalculationType").Result;
        }
    }
    public class AttrHelper
    {
        public AttributeInfo GetSiblingAttribute(string attrName, AttributeInfo siblingAttr)
        {
            return new AttributeInfoDAL().GetAttrByName(attrName, siblingAttr);
        }
    }
    public class OBTARODataWrapper
    {
        /// <summary>
        /// A process-wide static field that any code can read or replace.
        /// </summary>
        public static IFDGData obtaroDataGlobalObj;
    }
    public class CreateInstances
    {
    }
}
