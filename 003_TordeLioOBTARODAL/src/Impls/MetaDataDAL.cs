/*
 * Reads and seeds reference data through an Entity Framework context: metadata lists and their
 * values, object types, ticket purchasers and transporters, and stop-total attribute and formula
 * rows. Every method opens its own mainEntities context in a using block and calls ToList before
 * the context is disposed. No state is shared between calls, and the returned entities are not
 * tied to a live context. Five of the seven CreateMany overloads write only when their table is
 * empty, so running them after Delete has cleared the tables repopulates them. Several read
 * methods return null, not an empty sequence, when their guard fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Data.Entity;
using System.ComponentModel;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class MetaDataDAL : IMetaDataDAL
    {
        /// <summary>
        /// Adds every object type without checking existing rows, then commits them all with one
        /// SaveChanges. It returns the caller's original sequence, not the copied list, if at least
        /// one row was written; otherwise it returns null.
        /// </summary>
        public IEnumerable<DataEntities.ObjectType> CreateMany(IEnumerable<DataEntities.ObjectType> objs)
        {
            IEnumerable<DataEntities.ObjectType> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                List<DataEntities.ObjectType> oList = objs.ToList();
                foreach (DataEntities.ObjectType o in oList)
                {
                    dbContext.ObjectType.Add(o);
                }

                int rs = dbContext.SaveChanges();

                if (rs > 0)
                {
                    result = objs;
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves a list by name, then returns that list's active values. For example, "country"
        /// matches a list named "Country" under current-culture case-insensitive comparison, and
        /// the result is the active MetaData rows whose MetaDataList equals that list's MetaDataID.
        /// </summary>
        public IEnumerable<DataEntities.MetaData> GetMetadaForAType(string metadataType)
        {
            IEnumerable<DataEntities.MetaData> result = null;

            using (mainEntities model = new mainEntities())
            {
                // When the list table has no rows, or no list name matches, result stays null. If
                // a list matches but has no active values, an empty list comes back instead.
                if (model.MetaDataList.Count() > 0)
                {
                    var metaKey = model.MetaDataList.FirstOrDefault(a => a.MetaDataName.Equals(metadataType, StringComparison.CurrentCultureIgnoreCase));

                    if (metaKey != null)
                    {
                        result = model.MetaData.Where(x => x.MetaDataList.Value.Equals(metaKey.MetaDataID.Value) && x.IsActive == true).Distinct().ToList();
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// This method has no guard, so when a parent has no active children it returns an empty
        /// list, never null.
        /// </summary>
        public IEnumerable<DataEntities.MetaData> GetChildren(long parentMetadaID)
        {
            IEnumerable<DataEntities.MetaData> result = null;
            using (mainEntities model = new mainEntities())
            {
                result = model.MetaData.Where(x => x.ParentMetaDataID.Value.Equals(parentMetadaID) && x.IsActive == true).Distinct().ToList();
            }
            return result;

        }

        /// <summary>
        /// The whole table is loaded only to test whether it is empty. If any transporter already
        /// exists, nothing is added and null is returned, so repeated seeding cannot duplicate
        /// rows.
        /// </summary>
        public IEnumerable<DataEntities.TicketTransporter> CreateMany(IEnumerable<DataEntities.TicketTransporter> objs)
        {
            IEnumerable<DataEntities.TicketTransporter> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (dbContext.TicketTransporter.ToList().Count == 0)
                {
                    foreach (DataEntities.TicketTransporter o in objs)
                    {
                        dbContext.TicketTransporter.Add(o);
                    }
                    int rs = dbContext.SaveChanges();

                    if (rs > 0)
                    {
                        result = objs;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same write-once rule as the transporter overload: it adds rows only to an
        /// empty table and returns null when rows already exist.
        /// </summary>
        public IEnumerable<DataEntities.TicketPurchaser> CreateMany(IEnumerable<DataEntities.TicketPurchaser> objs)
        {
            IEnumerable<DataEntities.TicketPurchaser> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (dbContext.TicketPurchaser.ToList().Count == 0)
                {
                    foreach (DataEntities.TicketPurchaser o in objs)
                    {
                        dbContext.TicketPurchaser.Add(o);
                    }

                    int rs = dbContext.SaveChanges();

                    if (rs > 0)
                    {
                        result = objs;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The context is used only for the emptiness check; the rows go in through
        /// DataUtils.BulkInsert against the table named "MetaData". The method returns null in
        /// every case, even after an insert, so callers cannot use the result to tell whether
        /// anything was written.
        /// </summary>
        public IEnumerable<DataEntities.MetaData> CreateMany(IEnumerable<DataEntities.MetaData> objs)
        {
            IEnumerable<DataEntities.MetaData> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (dbContext.MetaData.ToList().Count == 0)
                {
                    DataUtils.BulkInsert<MetaData>(objs, "MetaData");
                }
            }
            return result;
        }

        /// <summary>
        /// Seeds metadata lists only when that table is empty. The lookups by name and by ID depend
        /// on these rows being present.
        /// </summary>
        public IEnumerable<DataEntities.MetaDataList> CreateMany(IEnumerable<DataEntities.MetaDataList> objs)
        {
            IEnumerable<DataEntities.MetaDataList> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (dbContext.MetaDataList.ToList().Count == 0)
                {
                    foreach (DataEntities.MetaDataList o in objs)
                    {
                        dbContext.MetaDataList.Add(o);
                    }
                    int rs = dbContext.SaveChanges();

                    if (rs > 0)
                    {
                        result = objs;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the write-once rule: it adds rows only when the attribute-info table is empty
        /// and returns the input on a successful save.
        /// </summary>
        public IEnumerable<DataEntities.StopTotalAttributeInfo> CreateMany(IEnumerable<DataEntities.StopTotalAttributeInfo> objs)
        {
            IEnumerable<DataEntities.StopTotalAttributeInfo> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (dbContext.StopTotalAttributeInfo.ToList().Count == 0)
                {

                    foreach (DataEntities.StopTotalAttributeInfo o in objs)
                    {
                        dbContext.StopTotalAttributeInfo.Add(o);
                    }
                    int rs = dbContext.SaveChanges();

                    if (rs > 0)
                    {
                        result = objs;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This overload does not check for existing rows, so every call appends, and calling it
        /// twice inserts the same set twice.
        /// </summary>
        public IEnumerable<DataEntities.StopTotalInfo> CreateMany(IEnumerable<DataEntities.StopTotalInfo> objs)
        {
            IEnumerable<DataEntities.StopTotalInfo> result = null;
            using (mainEntities dbContext = new mainEntities())
            {
                foreach (DataEntities.StopTotalInfo o in objs)
                {
                    dbContext.StopTotalInfo.Add(o);
                }
                int rs = dbContext.SaveChanges();

                if (rs > 0)
                {
                    result = objs;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every purchaser; Select(x =&gt; x) is an identity projection, so only Distinct
        /// and ToList shape the result.
        /// </summary>
        [Description("Get Purchasers")]
        public IEnumerable<DataEntities.TicketPurchaser> GetPurchasers()
        {
            IEnumerable<DataEntities.TicketPurchaser> result = null;

            using (mainEntities modal = new mainEntities())
            {
                result = modal.TicketPurchaser.Select(x => x).Distinct().ToList<DataEntities.TicketPurchaser>();
            }
            return result;
        }

        [Description("Get Transportes")]
        public IEnumerable<DataEntities.TicketTransporter> GetTransporters()
        {
            IEnumerable<DataEntities.TicketTransporter> result = null;

            using (mainEntities modal = new mainEntities())
            {
                result = modal.TicketTransporter.Select(x => x).Distinct().ToList<DataEntities.TicketTransporter>();
            }
            return result;
        }

        /// <summary>
        /// Despite returning "all", this keeps only attribute rows whose CalculationFormula is
        /// neither null nor empty.
        /// </summary>
        public IEnumerable<DataEntities.StopTotalAttributeInfo> GetAllAttributeInfo()
        {
            IEnumerable<DataEntities.StopTotalAttributeInfo> result = null;

            using (mainEntities modal = new mainEntities())
            {
                result = modal.StopTotalAttributeInfo.Where(x => x.CalculationFormula != null && x.CalculationFormula != string.Empty).ToList<DataEntities.StopTotalAttributeInfo>();
            }
            return result;
        }

        /// <summary>
        /// The empty list set at the start is always replaced by the query result, so the method
        /// returns an empty list rather than null when no row has a non-empty Formula.
        /// </summary>
        public IEnumerable<DataEntities.StopTotalInfo> GetNewStopTotalInfo()
        {
            IEnumerable<StopTotalInfo> result = new List<StopTotalInfo>();

            using (mainEntities modal = new mainEntities())
            {
                result = modal.StopTotalInfo.Where(x => x.Formula != null && x.Formula != string.Empty).ToList<DataEntities.StopTotalInfo>();
            }
            return result;
        }

        /// <summary>
        /// Clears the reference tables with raw SQL. Stop-total rows are removed only for the given
        /// routes, and every other listed table is emptied unconditionally. userID is not read in
        /// this body, and the method always returns 0.
        /// </summary>
        public int Delete(int userID, string routeIDsList)
        {

            using (mainEntities dbEntities = new mainEntities())
            {
                // Splits the comma-separated route IDs, drops empty entries and trims each one.
                // For example, "12, 7,,3" becomes the three values "12", "7" and "3".
                object[] routeIDs = (routeIDsList ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(r => (object)r.Trim())
                    .ToArray();
                // Builds one indexed placeholder per route; for three routes the result is
                // "{0},{1},{2}". ExecuteSqlCommand binds these placeholders to the routeIDs array
                // as parameters, so the route values never become part of the SQL text.
                string routePlaceholders = string.Join(",", routeIDs.Select((r, i) => "{" + i + "}"));

                // The statements run one after another in this order; each ExecuteSqlCommand call
                // is issued separately.
                dbEntities.Database.ExecuteSqlCommand("delete from readingType");
                dbEntities.Database.ExecuteSqlCommand("delete from attributeinfo");
                dbEntities.Database.ExecuteSqlCommand("delete from objecttype");
                dbEntities.Database.ExecuteSqlCommand("delete from metadata");
                dbEntities.Database.ExecuteSqlCommand("delete from metadatalist");
                dbEntities.Database.ExecuteSqlCommand("delete from ticketpurchaser");
                dbEntities.Database.ExecuteSqlCommand("delete from tickettransporter");
                dbEntities.Database.ExecuteSqlCommand("delete from stoptotalattributeinfo");
                // Matches stop-total rows to routes through the stop table, because StopTotalInfo
                // is filtered by stopid while the caller supplies RouteID values.
                dbEntities.Database.ExecuteSqlCommand("delete from stoptotalinfo where stopid in(select stopid from stop where RouteID in (" + routePlaceholders + "))", routeIDs);
                dbEntities.Database.ExecuteSqlCommand("delete from lookup");

            }
            return 0;

        }

        /// <summary>
        /// The guard counts MetaDataList rows, not MetaData rows. The method returns null while the
        /// list table is empty; otherwise it returns the first active value with this ID, or null
        /// if there is none.
        /// </summary>
        public MetaData GetMetadaByID(long metadataID)
        {
            MetaData result = null;

            using (mainEntities model = new mainEntities())
            {
                if (model.MetaDataList.Count() > 0)
                {
                    result = model.MetaData.FirstOrDefault(a => a.MetaDataID.Value.Equals(metadataID) && a.IsActive == true);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the purchaser table is empty or no row has this PurchaserID.
        /// </summary>
        public TicketPurchaser GetPurchaserByID(long purchaserID)
        {
            TicketPurchaser result = null;

            using (mainEntities model = new mainEntities())
            {
                if (model.TicketPurchaser.Count() > 0)
                {
                    result = model.TicketPurchaser.FirstOrDefault(a => a.PurchaserID.Value.Equals(purchaserID));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the transporter table is empty or no row has this TransporterID.
        /// </summary>
        public TicketTransporter GetTransporterByID(long transporterID)
        {
            TicketTransporter result = null;

            using (mainEntities model = new mainEntities())
            {
                if (model.TicketTransporter.Count() > 0)
                {
                    result = model.TicketTransporter.FirstOrDefault(a => a.TransporterID.Value.Equals(transporterID));
                }
            }
            return result;
        }

        /// <summary>
        /// Works like GetMetadaForAType but takes the list ID directly and skips the name lookup.
        /// The parameter metadataType is compared against MetaDataList, so it holds a list ID, not
        /// a name.
        /// </summary>
        public IEnumerable<MetaData> GetMetadaByListID(long metadataType)
        {
            IEnumerable<DataEntities.MetaData> result = null;

            using (mainEntities model = new mainEntities())
            {
                if (model.MetaDataList.Count() > 0)
                {
                    result = model.MetaData.Where(x => x.MetaDataList.Value.Equals(metadataType) && x.IsActive == true).Distinct().ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// A list row is matched by its MetaDataID. The result is null when the table is empty or
        /// the ID is unknown.
        /// </summary>
        public MetaDataList GetMetadataListByID(long metadataListID)
        {
            MetaDataList result = null;

            using (mainEntities model = new mainEntities())
            {
                if (model.MetaDataList.Count() > 0)
                {
                    result = model.MetaDataList.Where(x => x.MetaDataID.Value.Equals(metadataListID)).FirstOrDefault();
                }
            }
            return result;

        }

        /// <summary>
        /// Returns every list row with no filter, giving an empty list, not null, when the table
        /// has no rows.
        /// </summary>
        public IEnumerable<MetaDataList> GetAllMetadataList()
        {
            List<MetaDataList> result = null;
            using (mainEntities dbEntities = new mainEntities())
            {
                result = dbEntities.MetaDataList.ToList();
            }
            return result;
        }
    }
}
