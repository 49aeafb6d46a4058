/*
 * Declares the data-access contract for several metadata entity types: bulk creation for object
 * types, ticket transporters and purchasers, MetaData, MetaDataList and both stop-total types. It
 * also declares reads by type, list, ID or parent, and a delete scoped by user and route
 * identifiers.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMetaDataDAL
    {
        /// <summary>
        /// The CreateMany overloads differ only in the element type of their IEnumerable argument,
        /// so the compiler chooses one from the static type passed. A bare null argument is
        /// ambiguous and will not compile.
        /// </summary>
        IEnumerable<ObjectType> CreateMany(IEnumerable<ObjectType> obj);
        IEnumerable<TicketTransporter> CreateMany(IEnumerable<TicketTransporter> obj);
        IEnumerable<TicketPurchaser> CreateMany(IEnumerable<TicketPurchaser> obj);
        IEnumerable<TicketTransporter> GetTransporters();
        IEnumerable<TicketPurchaser> GetPurchasers();
        IEnumerable<MetaData> CreateMany(IEnumerable<MetaData> obj);
        IEnumerable<MetaDataList> CreateMany(IEnumerable<MetaDataList> obj);
        IEnumerable<StopTotalAttributeInfo> CreateMany(IEnumerable<StopTotalAttributeInfo> obj);
        IEnumerable<StopTotalInfo> CreateMany(IEnumerable<StopTotalInfo> obj);
        /// <summary>
        /// Scoped by an int user ID and a string of route identifiers, and returns an int.
        /// </summary>
        int Delete(int userID, string routeIDsList);
        IEnumerable<StopTotalAttributeInfo> GetAllAttributeInfo();
        IEnumerable<StopTotalInfo> GetNewStopTotalInfo();
        /// <summary>
        /// Takes a string selector, while GetMetadaByListID below takes a long parameter with the
        /// same name.
        /// </summary>
        IEnumerable<MetaData> GetMetadaForAType(string metadataType);
        IEnumerable<MetaData> GetMetadaByListID(long metadataType);
        MetaData GetMetadaByID(long metadataID);
        /// <summary>
        /// Reads the MetaData entries under a given parent metadata ID.
        /// </summary>
        IEnumerable<MetaData> GetChildren(long parentMetadaID);
        MetaDataList GetMetadataListByID(long metadataListID);
        IEnumerable<MetaDataList> GetAllMetadataList();
        /// <summary>
        /// Single-record reads by long ID for purchasers and transporters pair with the
        /// parameterless GetPurchasers and GetTransporters lists.
        /// </summary>
        TicketPurchaser GetPurchaserByID(long purchaserID);
        TicketTransporter GetTransporterByID(long transporterID);
    }
}
