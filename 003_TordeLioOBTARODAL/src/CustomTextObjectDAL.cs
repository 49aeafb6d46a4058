/*
 * Reads and writes TextReading values, each tied to a reading by ReadingID and told apart by
 * AttributeID. CreateMany upserts in bulk through DataUtils' SQLite commands, while the other
 * methods open a fresh Entity Framework context per call. GetMany tries the shared child query
 * first and falls back to a LINQ join on CustomReading only when that yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
	public class CustomTextObjectDAL : ICustomTextReadingsDAL
	{
		public IEnumerable<TextReading> CreateMany(IEnumerable<TextReading> objs, bool isFromRestore=false, bool isFromSync=false)
		{
			IEnumerable<TextReading> response = null;
			using (var dataContext = new Model.Model.mainEntities())
			{
				if(!isFromRestore)
				{
					var readingIDsList = objs.Select(x => x.ReadingID.Value).Distinct().ToList();
					List<TextReading> insertAppEntries = new List<TextReading>();
					List<TextReading> updateAppEntries = new List<TextReading>();
					// Existing rows are fetched untracked by ReadingID only, and the match on the
					// AttributeID pair is done in memory below.
					List<TextReading> existingAppEntries = dataContext.TextReading.AsNoTracking().Where(x => readingIDsList.Contains(x.ReadingID.Value)).ToList();
					foreach (var appEntry in objs)
					{
						// A row matches only when both ReadingID and AttributeID agree: with (7,
						// 2) stored at PK 40, input (7, 2) becomes an update of PK 40 and input
						// (7, 3) an insert.
						var outEntry = existingAppEntries.FirstOrDefault(x => x.ReadingID.Value.Equals(appEntry.ReadingID.Value) && x.AttributeID.Value.Equals(appEntry.AttributeID.Value));
						if (outEntry != null)
						{
							// Copying the stored PK is what lets BulkUpdate's WHERE PK = @PK hit
							// that row.
							appEntry.PK = outEntry.PK;
							updateAppEntries.Add(appEntry);
						}
						else
						{
							insertAppEntries.Add(appEntry);
						}
					}

					// Updates and inserts each commit in their own SQLite transaction, outside the
					// EF context, so a failing insert batch keeps the updates.
					if (updateAppEntries.Count > 0)
					{
						DataUtils.BulkUpdate<TextReading>(updateAppEntries, "TextReading");
					}
					if (insertAppEntries.Count > 0)
					{
						DataUtils.BulkInsert<TextReading>(insertAppEntries, "TextReading");
					}
					// The input is returned as is: updated entries carry their PK, while inserted
					// ones do not, since BulkInsert leaves PK out.
					response = objs;
				}
				else
				{
					// On restore, rows are inserted as given, with no lookup for existing rows.
					DataUtils.BulkInsert<TextReading>(objs, "TextReading");
					response = objs;
				}				
			}
			return response;
		}

		public TextReading Create(TextReading curObj)
		{
			TextReading response = null;
			using (var dataContext = new Model.Model.mainEntities())
			{
				dataContext.TextReading.Add(curObj);
				var result = dataContext.SaveChanges();
				if (result > 0)
				{
					response = curObj;
				}
			}
			return response;
		}

		public IEnumerable<TextReading> UpdateMany(IEnumerable<TextReading> objs)
		{
			IEnumerable<TextReading> response = null;
			using (var dataContext = new Model.Model.mainEntities())
			{
				foreach (var custReading in objs)
				{
					// Marking each entity Modified attaches it and writes all its columns, keyed
					// by its PK.
					dataContext.Entry(custReading).State = System.Data.Entity.EntityState.Modified;
				}
				var result = dataContext.SaveChanges();
				if (result > 0)
				{
					response = objs;
				}
			}
			return response;
		}

		public bool DeleteMany (IEnumerable<long> ids)
		{
			bool response = false;
			using (var dataContext = new Model.Model.mainEntities())
			{
				foreach (var id in ids)
				{
					var pk = (int)id;
					// Single throws unless exactly one CustomReading has this PK, which ends the
					// call before anything is saved.
					CustomReading cReading = dataContext.CustomReading.Single(p => p.PK == pk);
					TextReading tReading = null;
					// Every TextReading row is enumerated for each id; rows of the same ReadingID
					// that are Red turn Green, and any match at all, recolored or not, sets
					// response.
					foreach (var reading in dataContext.TextReading)
					{
						if ((reading.ReadingID.Value)==cReading.ReadingID.Value)
						{
							response = true;
							tReading = reading;
							if (tReading.ColorCode == (long)Colors.Red)
							{
								tReading.ColorCode = (long)Colors.Green;
							}
						}

					}
				}

				// Changes are saved only when some id had values; otherwise false is returned with
				// nothing written.
				if (response)
				{
					dataContext.SaveChanges();
					return true;
				}
			}
			return false;
		}

		public IEnumerable<TextReading> GetEntitiesFromDB(CustomReading objs)
		{
			IEnumerable<TextReading> response = null;
			using (var dataContext = new Model.Model.mainEntities())
			{

				response = dataContext.TextReading.Where(x => x.ReadingID.Value == objs.ReadingID.Value).ToList();
			}
			return response;
		}

		/// <summary>
		/// Values of given readings (ReadingIDs, or StopReadingIDs as the CustType and StopTotal
		/// modes pass them) are read through the shared StringConsts child query. Otherwise the
		/// values are found through their CustomReading, with the RequestContext filters on it,
		/// null meaning "don't filter": stop object, stop object type, stop and the ReadingDate
		/// day range. Both ways leave out values of deleted readings.
		/// </summary>
		public IEnumerable<TextReading> GetMany(RequestContext rctx)
		{
			var values = ReadingFilters.ChildValues<TextReading>(rctx, "TextReading");
			if (values != null)
			{
				return values;
			}

			DateTime? fromDate, toDate;
			ReadingFilters.DateRange(rctx, out fromDate, out toDate);
			using (var dataContext = new Model.Model.mainEntities())
			{
				// Distinct drops repeats the join produces when several CustomReading rows share a
				// ReadingID; only readings with ReadingNumber above zero count.
				return (from a in dataContext.TextReading
						join r in dataContext.CustomReading on a.ReadingID equals r.ReadingID
						where (rctx.StopObjectID == null || r.StopObjectID == rctx.StopObjectID)
							  && (rctx.StopObjectTypeID == null || r.ObjectTypeID == rctx.StopObjectTypeID)
							  && (rctx.StopID == null || r.StopID == rctx.StopID)
							  && (fromDate == null || r.ReadingDate >= fromDate)
							  && (toDate == null || r.ReadingDate < toDate)
							  && (r.IsDeleted == null || r.IsDeleted == 0) && r.ReadingNumber > 0
						select a).Distinct().ToList();
			}
		}
	}
}
