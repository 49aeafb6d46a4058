/*
 * Exposes create, read and delete operations for metadata, metadata lists, object types, ticket
 * purchasers, ticket transporters and stop-total records by passing each call to the data access
 * layer and wrapping the outcome in a result envelope. Every public method follows the same path:
 * build a fresh MetaDataDAL, call the matching DAL method once inside a try, and pass the outcome
 * to ApiResultHelper.GetResult. On success that call gets true and two empty strings; on failure
 * it gets false, an empty string and the caught exception. Nothing is stored on the instance, so
 * no state is shared between calls and they can run in any order. Exceptions thrown by the DAL
 * calls reach the caller inside the returned envelope rather than being rethrown.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using OBTAROCommonResponses = TordeLio.OBTARO.Common.Responses;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Business Layer for MetaData
    /// </summary>
    public class MetaDataBL : IMetaDataBL
    {
        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<ObjectType>> CreateMany(IEnumerable<ObjectType> objs)
        {
            // Both branches assign this before the return, so null is not returned from here; if
            // GetResult throws inside the catch block, that exception leaves the method instead.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<ObjectType>> response = null;
            // Stays null if the DAL call throws, because the assignment never completes; the
            // failure envelope then carries null as its data.
            IEnumerable<ObjectType> objTypes = null;

            // The DAL is created outside the try, so an exception from its constructor goes to the
            // caller unwrapped instead of becoming a failure envelope. A new instance per call
            // means no DAL state carries over between requests.
            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Overload resolution picks this method when the argument's static type is
                // IEnumerable<ObjectType>; a bare null literal is ambiguous among the CreateMany
                // overloads and will not compile. The DAL's return value is passed through
                // unchanged as the envelope's data.
                objTypes = metaDataDAL.CreateMany(objs);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<ObjectType>>(
                    true, string.Empty, string.Empty
                    , objTypes, 0, 0);
            }
            catch (Exception exc)
            {
                // Every exception type is caught, including one from the success-branch GetResult
                // call; in that case objTypes already holds the DAL result, so the failure
                // envelope carries data from a create that did complete.
                response = ApiResultHelper.GetResult<IEnumerable<ObjectType>>(
                    false, string.Empty, exc
                    , objTypes, 0, 0);
            }

            // A failed create still returns normally, so callers must read the envelope's success
            // flag to tell the outcomes apart.
            return response;
        }


        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketPurchaser>> CreateMany(IEnumerable<TicketPurchaser> objs)
        {
            // Same envelope shape as the ObjectType overload, typed for TicketPurchaser elements.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketPurchaser>> response = null;
            // Named objTypes although it holds TicketPurchaser items; it stays null when the DAL
            // call throws.
            IEnumerable<TicketPurchaser> objTypes = null;

            // Constructor failures here escape uncaught, as in every method of this class.
            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // No check on objs is made first: an empty or null sequence goes to the DAL as
                // given, and the DAL's value or exception decides the envelope.
                objTypes = metaDataDAL.CreateMany(objs);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(
                    true, string.Empty, string.Empty
                    , objTypes, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope: false, an empty string, the exception, and null data unless
                // the DAL call had already returned before GetResult threw.
                response = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(
                    false, string.Empty, exc
                    , objTypes, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketTransporter>> CreateMany(IEnumerable<TicketTransporter> objs)
        {
            // Chosen by overload resolution for IEnumerable<TicketTransporter> arguments.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketTransporter>> response = null;
            IEnumerable<TicketTransporter> objTypes = null;

            // Fresh DAL per call; nothing is reused from earlier calls.
            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // If the DAL returns a lazily evaluated sequence, errors raised while it is
                // enumerated appear later in the caller, outside this try, and are not turned into
                // a failure envelope.
                objTypes = metaDataDAL.CreateMany(objs);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(
                    true, string.Empty, string.Empty
                    , objTypes, 0, 0);
            }
            catch (Exception exc)
            {
                // The two trailing arguments are the literal 0 on both branches, so they do not
                // change with the number of items returned.
                response = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(
                    false, string.Empty, exc
                    , objTypes, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> CreateMany(IEnumerable<MetaData> objs)
        {
            // Envelope for the MetaData overload; both branches pass this into GetResult with the
            // same trailing zeros.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> response = null;
            // Holds the DAL result; null if the DAL call throws.
            IEnumerable<MetaData> result = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // The DAL result is forwarded without inspection; a null return still produces a
                // success envelope.
                result = metaDataDAL.CreateMany(objs);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    true, string.Empty, string.Empty
                    , result, 0, 0);
            }
            catch (Exception exc)
            {
                // The exception object itself is handed to GetResult, so how it is rendered into
                // the envelope is decided there.
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    false, string.Empty, exc
                    , result, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaDataList>> CreateMany(IEnumerable<MetaDataList> objs)
        {
            // Overload for IEnumerable<MetaDataList>; otherwise identical in flow to the MetaData
            // overload.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaDataList>> response = null;
            IEnumerable<MetaDataList> result = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Input is not checked before the DAL call; validation and duplicate handling, if
                // any, happen below this layer.
                result = metaDataDAL.CreateMany(objs);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(
                    true, string.Empty, string.Empty
                    , result, 0, 0);
            }
            catch (Exception exc)
            {
                // On failure, result is null unless the success-branch GetResult was the call that
                // threw.
                response = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(
                    false, string.Empty, exc
                    , result, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Accepts a parameter named source rather than objs, but the flow is the same: one DAL
        /// CreateMany call wrapped in a success or failure envelope.
        /// </summary>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> CreateMany(IEnumerable<StopTotalAttributeInfo> source)
        {
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> response = null;
            IEnumerable<StopTotalAttributeInfo> result = null;

            // Created before the try, so constructor exceptions are not wrapped.
            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Resolved to the DAL overload for IEnumerable<StopTotalAttributeInfo> by the
                // static type of source.
                result = metaDataDAL.CreateMany(source);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(
                    true, string.Empty, string.Empty
                    , result, 0, 0);
            }
            catch (Exception exc)
            {
                // Any exception from the DAL ends up in the envelope with the success flag false.
                response = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(
                    false, string.Empty, exc
                    , result, 0, 0);
            }

            return response;
        }

        /// <summary>
        /// Creates the many.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalInfo>> CreateMany(IEnumerable<StopTotalInfo> source)
        {
            // Envelope for StopTotalInfo creation, built the same way as the other CreateMany
            // overloads.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalInfo>> response = null;
            IEnumerable<StopTotalInfo> result = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // The DAL's returned sequence becomes the envelope data as-is, without copying or
                // counting.
                result = metaDataDAL.CreateMany(source);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(
                    true, string.Empty, string.Empty
                    , result, 0, 0);
            }
            catch (Exception exc)
            {
                // Null data here unless the DAL call had already completed.
                response = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(
                    false, string.Empty, exc
                    , result, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the metada for a type.
        /// </summary>
        /// <param name="metadataType">Type of the metadata.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> GetMetadaForAType(string metadataType)
        {
            // Wraps the lookup of metadata by the metadataType string.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> response = null;
            IEnumerable<MetaData> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // metadataType is forwarded unchecked, so a null or empty string reaches the DAL
                // and its behaviour decides the outcome.
                objs = metaDataDAL.GetMetadaForAType(metadataType);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // A failed lookup yields null data with the success flag false; an empty result
                // from a successful lookup keeps the flag true.
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// The parameter named metadataType is a long here and is passed to the DAL's
        /// GetMetadaByListID.
        /// </summary>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> GetMetadaByListID(long metadataType)
        {
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> response = null;
            IEnumerable<MetaData> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // No range check is made; zero or negative values are forwarded as given.
                objs = metaDataDAL.GetMetadaByListID(metadataType);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope with null data and the caught exception.
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Here result names the envelope and objs the data, the reverse of the CreateMany naming.
        /// </summary>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> GetAllAttributeInfo()
        {
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> result = null;
            IEnumerable<StopTotalAttributeInfo> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Takes no input; the DAL decides which attribute records are returned.
                objs = metaDataDAL.GetAllAttributeInfo();

                //no errors
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // objs is null at this point unless GetResult in the try was what threw.
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return result;
        } 


        /// <summary>
        /// Fetches stop-total records from the DAL's GetNewStopTotalInfo call and wraps them like
        /// the other reads.
        /// </summary>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalInfo>> GetNewStopTotalInfo()
        {
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<StopTotalInfo>> result = null;
            // Unlike the other methods, this starts as an empty List, so a failure envelope
            // carries an empty sequence instead of null; callers must use the success flag, not a
            // null check, to detect failure.
            IEnumerable<StopTotalInfo> objs = new List<StopTotalInfo>();

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Replaces the empty list with whatever the DAL returns, including null if it
                // returns null.
                objs = metaDataDAL.GetNewStopTotalInfo();

                //no errors
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // If the DAL threw, objs is still the initial empty List.
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return result;
        } 



        /// <summary>
        /// Gets the transporters.
        /// </summary>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketTransporter>> GetTransporters()
        {
            // Read-only wrapper over the DAL transporter listing.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketTransporter>> response = null;
            IEnumerable<TicketTransporter> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // The sequence is returned as the DAL produced it; a lazy sequence would be
                // enumerated only by the caller.
                objs = metaDataDAL.GetTransporters();

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // Data is null when the DAL throws.
                response = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the purchasers.
        /// </summary>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketPurchaser>> GetPurchasers()
        {
            // Read-only wrapper over the DAL purchaser listing.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<TicketPurchaser>> response = null;
            IEnumerable<TicketPurchaser> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // No filtering or ordering is applied here; both come from the DAL if present.
                objs = metaDataDAL.GetPurchasers();

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope: flag false, exception attached, data null.
                response = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Deletes the given items.
        /// </summary>
        /// <param name="userID">The user ID.</param>
        /// <param name="routeIDsList">The route I ds list.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<int> Delete(int userID, string routeIDsList)
        {
            // The int payload is whatever the DAL's Delete returns.
            OBTAROCommonResponses.OBTAROApiResult<int> response = null;
            // Starts at 0, so a failed call reports 0; a successful call can also return 0, so
            // only the success flag separates the two.
            int obj = 0;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // routeIDsList is passed as an unparsed string together with userID; any splitting
                // or validation of it happens in the DAL.
                obj = metaDataDAL.Delete(userID, routeIDsList);

                //no errors
                response = ApiResultHelper.GetResult<int>(
                    true, string.Empty, string.Empty
                    , obj, 0, 0);
            }
            catch (Exception exc)
            {
                // obj is still 0 here unless the DAL call returned before GetResult threw.
                response = ApiResultHelper.GetResult<int>(
                    false, string.Empty, exc
                    , obj, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets a metaData parent's children.
        /// </summary>
        /// <param name="parentMetadataID">The parent metadata ID.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> GetChildren(long parentMetadataID)
        {
            // Wraps the DAL lookup of MetaData children by parent ID.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaData>> response = null;
            IEnumerable<MetaData> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // parentMetadataID is forwarded unchecked; an ID with no children yields whatever
                // the DAL returns, wrapped as success.
                objs = metaDataDAL.GetChildren(parentMetadataID);

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // Null data with the flag false when the DAL throws.
                response = ApiResultHelper.GetResult<IEnumerable<MetaData>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the metada by ID.
        /// </summary>
        /// <param name="metadataID">The metadata ID.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<MetaData> GetMetadaByID(long metadataID)
        {
            // Single-item lookup, wrapped as MetaData rather than a sequence.
            OBTAROCommonResponses.OBTAROApiResult<MetaData> response = null;
            MetaData obj = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // A null from the DAL is still wrapped with the success flag true, since nothing
                // here checks the value.
                obj = metaDataDAL.GetMetadaByID(metadataID);

                //no errors
                response = ApiResultHelper.GetResult<MetaData>(
                    true, string.Empty, string.Empty
                    , obj, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure carries null data and the exception.
                response = ApiResultHelper.GetResult<MetaData>(
                    false, string.Empty, exc
                    , obj, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the purchaser by ID.
        /// </summary>
        /// <param name="purchaserID">The purchaser ID.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<TicketPurchaser> GetPurchaserByID(long purchaserID)
        {
            // Single TicketPurchaser lookup by ID.
            OBTAROCommonResponses.OBTAROApiResult<TicketPurchaser> response = null;
            TicketPurchaser obj = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // No range check on purchaserID; the DAL gets the value as given.
                obj = metaDataDAL.GetPurchaserByID(purchaserID);

                //no errors
                response = ApiResultHelper.GetResult<TicketPurchaser>(
                    true, string.Empty, string.Empty
                    , obj, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope with null data.
                response = ApiResultHelper.GetResult<TicketPurchaser>(
                    false, string.Empty, exc
                    , obj, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the transporter by ID.
        /// </summary>
        /// <param name="transporterID">The transporter ID.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<TicketTransporter> GetTransporterByID(long transporterID)
        {
            // Single TicketTransporter lookup by ID.
            OBTAROCommonResponses.OBTAROApiResult<TicketTransporter> response = null;
            TicketTransporter obj = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // A missing transporter yields whatever the DAL returns, wrapped with the success
                // flag true.
                obj = metaDataDAL.GetTransporterByID(transporterID);

                //no errors
                response = ApiResultHelper.GetResult<TicketTransporter>(
                    true, string.Empty, string.Empty
                    , obj, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope with null data.
                response = ApiResultHelper.GetResult<TicketTransporter>(
                    false, string.Empty, exc
                    , obj, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets the metadata list by ID.
        /// </summary>
        /// <param name="metaDataListID">The meta data list ID.</param>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<MetaDataList> GetMetadataListByID(long metaDataListID)
        {
            // Single MetaDataList lookup by ID.
            OBTAROCommonResponses.OBTAROApiResult<MetaDataList> response = null;
            MetaDataList obj = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // Value forwarded unchanged into the success envelope.
                obj = metaDataDAL.GetMetadataListByID(metaDataListID);

                //no errors
                response = ApiResultHelper.GetResult<MetaDataList>(
                    true, string.Empty, string.Empty
                    , obj, 0, 0);
            }
            catch (Exception exc)
            {
                // Failure envelope with null data.
                response = ApiResultHelper.GetResult<MetaDataList>(
                    false, string.Empty, exc
                    , obj, 0, 0);
            }

            return response;
        }


        /// <summary>
        /// Gets all metadata list.
        /// </summary>
        /// <returns></returns>
        public OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaDataList>> GetAllMetadataList()
        {
            // Lists every MetaDataList the DAL returns, without paging; the trailing GetResult
            // arguments stay 0.
            OBTAROCommonResponses.OBTAROApiResult<IEnumerable<MetaDataList>> response = null;
            IEnumerable<MetaDataList> objs = null;

            IMetaDataDAL metaDataDAL = new MetaDataDAL();

            try
            {
                // No filtering here; the DAL decides the contents and order.
                objs = metaDataDAL.GetAllMetadataList();

                //no errors
                response = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(
                    true, string.Empty, string.Empty
                    , objs, 0, 0);
            }
            catch (Exception exc)
            {
                // Flag false, exception attached, data null unless GetResult was what threw.
                response = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(
                    false, string.Empty, exc
                    , objs, 0, 0);
            }

            return response;
        }
    }
}
