/*
 * Loads lookup lists once into static fields shared across the process, so callers such as the
 * reading recurrence check read them without another service call. The static constructor fills
 * every field on first access to the class by calling the metadata business layer and blocking on
 * each task's Result in turn. GetGenericMeta instead fetches a list by numeric ID on every call
 * and keeps nothing.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Impls;

namespace TordeLio.OBTAROModule.Workspace
{
    public class PickListData
    {
        #region Meta Fields

        public static IEnumerable<MetaData> DataInputMeta;
        public static IEnumerable<MetaData> AuthLevelMeta;
        public static IEnumerable<MetaData> WellTypeCode;
        public static IEnumerable<MetaData> ProducingMethodCode;
        public static IEnumerable<MetaData> CalcTypeMeta;
        public static IEnumerable<MetaData> RunTicketTypes;
        public static IEnumerable<MetaData> TankRunTicketTypes;
        public static IEnumerable<MetaData> TankTypes;
        public static IEnumerable<MetaData> Dispositions;
        public static IEnumerable<MetaData> ProdSubTypeMeta;
        public static IEnumerable<MetaData> ProdTypeMeta;
        public static IEnumerable<MetaData> ReadingRecurrence;
        public static IEnumerable<MetaData> DowntimeSubReasons;
        public static IEnumerable<TicketPurchaser> Purchasers;
        public static IEnumerable<TicketTransporter> Transporters;
        public static IEnumerable<MetaData> EquipmentTypes;
        #endregion

        /// <summary>
        /// Runs once, before the first use of any member. If any call here throws, that access and
        /// every later one fail with a TypeInitializationException, so no list is usable afterward.
        /// </summary>
        static PickListData()
        {
            var metaDataBL = new MetaDataBL();

            DataInputMeta = metaDataBL.GetMetadaForAType("DataInputMethod").Result;
            WellTypeCode = metaDataBL.GetMetadaForAType("WellType").Result;
            ProducingMethodCode = metaDataBL.GetMetadaForAType("ProducingMethod").Result;
            CalcTypeMeta = metaDataBL.GetMetadaForAType("CalculationType").Result;
            RunTicketTypes = metaDataBL.GetMetadaForAType("TicketType").Result;
            TankRunTicketTypes = metaDataBL.GetMetadaForAType("RunTicketType").Result;
            TankTypes = metaDataBL.GetMetadaForAType("TankType").Result;
            Dispositions = metaDataBL.GetMetadaForAType("Disposition").Result;
            ProdSubTypeMeta = metaDataBL.GetMetadaForAType("ProductSubType").Result;
            ProdTypeMeta = metaDataBL.GetMetadaForAType("ProductType").Result;
            // ReadingRecurrenceValidation.Validate searches this list with First, so it must hold
            // the selected reading type's entry and one whose code reads AsRequired once spaces
            // are removed.
            ReadingRecurrence = metaDataBL.GetMetadaForAType("ReadingRecurrence").Result;
            DowntimeSubReasons = metaDataBL.GetMetadaForAType("DownTimeSubReason").Result;
            AuthLevelMeta = metaDataBL.GetMetadaForAType("AuthorityLevel").Result;
            Purchasers = metaDataBL.GetPurchasers().Result;
            Transporters = metaDataBL.GetTransporters().Result;
            EquipmentTypes = metaDataBL.GetMetadaForAType("EquipmentType").Result;
        }
        
        public static IEnumerable<MetaData> GetGenericMeta(long metaType)
        {
            var metaDataBL = new MetaDataBL();
            var resultList = metaDataBL.GetMetadaByListID(metaType).Result;
            return resultList;
        }
            
    }
}
