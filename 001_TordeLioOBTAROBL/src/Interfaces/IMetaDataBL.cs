/*
 * Declares bulk creation for seven entity kinds through overloads of CreateMany, plus getters for
 * purchasers, transporters, metadata and stop-total info. It also declares a Delete that takes a
 * user id and a string of route ids. Every call returns an OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IMetaDataBL
    {
        /// <summary>
        /// CreateMany is overloaded on element type, and the overload is chosen from the argument's
        /// static type. For example, passing a List&lt;MetaData&gt; picks the MetaData overload,
        /// and passing a List&lt;TicketPurchaser&gt; picks the purchaser overload.
        /// </summary>
        OBTAROApiResult<IEnumerable<ObjectType>> CreateMany(IEnumerable<ObjectType> objs);
        OBTAROApiResult<IEnumerable<TicketTransporter>> CreateMany(IEnumerable<TicketTransporter> objs);
        OBTAROApiResult<IEnumerable<TicketPurchaser>> CreateMany(IEnumerable<TicketPurchaser> objs);
        OBTAROApiResult<IEnumerable<MetaData>> CreateMany(IEnumerable<MetaData> objs);
        OBTAROApiResult<IEnumerable<MetaDataList>> CreateMany(IEnumerable<MetaDataList> objs);
        OBTAROApiResult<IEnumerable<TicketPurchaser>> GetPurchasers();
        OBTAROApiResult<IEnumerable<TicketTransporter>> GetTransporters();
        OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> CreateMany(IEnumerable<StopTotalAttributeInfo> objs);
        /// <summary>
        /// userId is an int here even though other interfaces use long for ids, and the route ids
        /// come as one string.
        /// </summary>
        OBTAROApiResult<int> Delete(int userId, string routeIDsList);
        OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> GetAllAttributeInfo();
        OBTAROApiResult<IEnumerable<StopTotalInfo>> GetNewStopTotalInfo();
        /// <summary>
        /// GetMetadaForAType takes a string, while GetMetadaByListID takes a long, even though its
        /// parameter is also named metadataType.
        /// </summary>
        OBTAROApiResult<IEnumerable<MetaData>> GetMetadaForAType(string metadataType);
        OBTAROApiResult<IEnumerable<MetaData>> GetMetadaByListID(long metadataType);
        OBTAROApiResult<MetaData> GetMetadaByID(long metadataID);
        OBTAROApiResult<IEnumerable<MetaData>> GetChildren(long parentMetadataID);
        OBTAROApiResult<IEnumerable<MetaDataList>> GetAllMetadataList();
        OBTAROApiResult<TicketPurchaser> GetPurchaserByID(long purchaserID);
        OBTAROApiResult<TicketTransporter> GetTransporterByID(long transporterID);
        /// <summary>
        /// This overload's parameter is named result, but it is the input collection to create.
        /// </summary>
        OBTAROApiResult<IEnumerable<StopTotalInfo>> CreateMany(IEnumerable<StopTotalInfo> result);
    }
}
