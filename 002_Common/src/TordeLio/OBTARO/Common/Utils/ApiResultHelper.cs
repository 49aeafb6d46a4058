/*
 * Builds OBTAROApiResult envelopes holding a success flag, message, result, error map, result
 * count and page count. The public overloads turn an exception, a single error string or a list of
 * error strings into a string dictionary and pass it to one of two private builders. The private
 * GetResult derives the count from a List's Count when no total is given, while GetGridResult
 * takes only the given total. Both use UpdatePageCount to turn the count and page size into a page
 * total. Two simpler builders set message and counts only from whether a model is present.
 */
using TordeLio.OBTARO.Common.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

namespace TordeLio.OBTARO.Common.Utils
{
	public static class ApiResultHelper
	{

		/// <summary>
		/// The message comes from whether objModel is null, not from success; a non-null model is
		/// reported as one result on one page.
		/// </summary>
		public static OBTAROApiResult<T> GetResult<T>(Boolean success, String message, T objModel)
		{
			OBTAROApiResult<T> outObj = new OBTAROApiResult<T>() { Success = success };
			if (objModel == null)
			{
				outObj.Message = StringUtils.MsgFailed;
			}
			else
			{
				outObj.Message = StringUtils.MsgSucceeded;
				outObj.Result = objModel;
				outObj.ResultCount = 1;
				outObj.TotPageCount = 1;
			}
			return outObj;
		}

		/// <summary>
		/// Unlike the GetResult above, a null model keeps the caller's message; a non-null model
		/// still gets the stock success text.
		/// </summary>
		public static OBTAROApiResult<T> GetMessagedResult<T>(Boolean success, String message, T objModel)
		{
			OBTAROApiResult<T> outObj = new OBTAROApiResult<T>() { Success = success };
			if (objModel == null)
			{
				outObj.Message = message;
				outObj.Result = default(T);
			}
			else
			{
				outObj.Message = StringUtils.MsgSucceeded;
				outObj.Result = objModel;
				outObj.ResultCount = 1;
				outObj.TotPageCount = 1;
			}
			return outObj;
		}

		public static OBTAROApiResult<T> GetResult<T>(Boolean success, String message, Exception ex, T obj, int limit = 0, int totCount = 0)
		{
			// Errors stays null when there is no exception, rather than holding an empty map.
			Dictionary<String, string> errorMap = null;
			if (ex != null)
			{
				errorMap = BuildDictionaryMessage(ex);
			}
			return GetResult<T>(success, message, errorMap, obj, limit, totCount);
		}

		public static OBTAROApiResult<T> GetResult<T>(Boolean success, String message, String errMsg, T obj, int limit = 0, int totCount = 0)
		{
			Dictionary<String, string> errorMap = null;
			// A null or empty errMsg leaves Errors null.
			if (!String.IsNullOrEmpty(errMsg))
			{
				errorMap = BuildDictionaryMessage(errMsg);
			}
			return GetResult<T>(success, message, errorMap, obj, limit, totCount);
		}

		public static OBTAROApiResult<T> GetResult<T>(Boolean success, String message, List<String> LErrMsg, T obj, int limit = 0, int totCount = 0)
		{
			Dictionary<String, string> errorMap = null;
			// A non-null list always yields a map, which is empty if every entry is null or empty.
			if (LErrMsg != null)
			{
				errorMap = BuildErrorMessage(LErrMsg);
			}
			return GetResult<T>(success, message, errorMap, obj, limit, totCount);
		}

		/// <summary>
		/// Same error conversions as GetResult, but the count is taken only from totCount and never
		/// read from the object.
		/// </summary>
		public static OBTAROApiResult<T> GetGridResult<T>(Boolean success, String message, Exception ex, T obj, int limit = 0, int totCount = 0)
		{
			Dictionary<String, string> errorMap = null;
			if (ex != null)
			{
				errorMap = BuildDictionaryMessage(ex);
			}
			return GetGridResult(success, message, errorMap, obj, limit, totCount);
		}

		public static OBTAROApiResult<T> GetGridResult<T>(Boolean success, String message, String errMsg, T obj, int limit = 0, int totCount = 0)
		{
			Dictionary<String, string> errorMap = null;
			if (!String.IsNullOrEmpty(errMsg))
			{
				errorMap = BuildDictionaryMessage(errMsg);
			}
			return GetGridResult(success, message, errorMap, obj, limit, totCount);
		}

		public static OBTAROApiResult<T> GetGridResult<T>(Boolean success, String message, List<String> LErrMsg, T obj, int limit = 0, int totCount = 0)
		{
			Dictionary<String, string> errorMap = null;
			if (LErrMsg != null)
			{
				errorMap = BuildErrorMessage(LErrMsg);
			}
			return GetGridResult(success, message, errorMap, obj, limit, totCount);
		}

		private static OBTAROApiResult<T> GetResult<T>(Boolean success, String message, IDictionary<string, string> errorMap, T obj, int limit, int totCount = 0)
		{
			OBTAROApiResult<T> outObj = new OBTAROApiResult<T>() { Success = success };
			// Result is filled only on success, so a failed call never carries obj back.
			if (success)
			{
				outObj.Result = obj;
			}
			outObj.Errors = errorMap;
			// A null or empty message falls back to the stock text matching success.
			if (String.IsNullOrEmpty(message))
			{
				outObj.Message = success ? StringUtils.MsgSucceeded : StringUtils.MsgFailed;
			}
			else
			{
				outObj.Message = message;
			}

			//Update outObj.ResultCount and pageCount
			if (outObj.Success && obj != null)
			{
				// A non-zero totCount is kept; the Count property is read only when totCount is 0.
				outObj.ResultCount = totCount; //init with total received
											   //if object type  is List
				if (obj.GetType().IsGenericType)
				{
					var objGenericType = obj.GetType().GetGenericTypeDefinition();
					// Counting and paging apply when obj's runtime type is the generic List<>;
					// other generic types such as Dictionary<,> keep ResultCount at totCount and
					// leave TotPageCount unset.
					if (objGenericType == typeof(IList) || objGenericType == typeof(ICollection) ||
						objGenericType == typeof(List<>))
					{
						if (totCount == 0)
						{
							//Calculate the count for the good one
							PropertyInfo objCount = obj.GetType().GetProperty("Count");
							if (objCount != null)
							{
								int val = (int)objCount.GetValue(obj, null);
								outObj.ResultCount = val;
							}
						}
						//We know this is a list because other parcing didn't 'err'
						UpdatePageCount(outObj, limit);
					}
				}
			}
			return outObj;
		}

		private static OBTAROApiResult<T> GetGridResult<T>(Boolean success, String message, IDictionary<string, string> errorMap, T obj, int limit, int totCount = 0)
		{
			OBTAROApiResult<T> outObj = new OBTAROApiResult<T>() { Success = success };
			if (success)
			{
				outObj.Result = obj;
			}
			outObj.Errors = errorMap;
			if (String.IsNullOrEmpty(message))
			{
				outObj.Message = success ? StringUtils.MsgSucceeded : StringUtils.MsgFailed;
			}
			else
			{
				outObj.Message = message;
			}

			//Update outObj.ResultCount and pageCount
			if (outObj.Success && obj != null)
			{
				outObj.ResultCount = totCount; //init with total received
				// Unlike GetResult, paging runs for any non-null obj, so a total of 40 with limit
				// 15 gives 3 pages whatever obj is.
				UpdatePageCount(outObj, limit);
			}
			return outObj;
		}

		/// <summary>
		/// Ceiling division: 25 results with limit 10 gives 25/10 = 2 plus 1 for the remainder 5,
		/// so 3 pages. A limit of 0 or less makes it one page, and a count of 0 leaves TotPageCount
		/// untouched.
		/// </summary>
		private static void UpdatePageCount<T>(OBTAROApiResult<T> obj, int limit)
		{
			if (obj.ResultCount > 0)
			{
				obj.TotPageCount = 1;
				if (limit > 0)
				{
					obj.TotPageCount = obj.ResultCount / limit + (obj.ResultCount % limit > 0 ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// The message goes under the key Error, then each ex.Data entry is added under its key's
		/// string form; Add throws ArgumentException if a key string repeats or equals Error, and a
		/// null value throws on ToString.
		/// </summary>
		private static Dictionary<string, string> BuildDictionaryMessage(Exception ex)
		{
			Dictionary<string, string> outputDictionary = new Dictionary<string, string>();
			if (!String.IsNullOrEmpty(ex.Message))
			{
				outputDictionary.Add("Error", ex.Message);
			}
			foreach (DictionaryEntry kvp in ex.Data)
			{
				outputDictionary.Add(kvp.Key.ToString(), kvp.Value.ToString());
			}
			return outputDictionary;
		}

		private static Dictionary<string, string> BuildDictionaryMessage(string errMsg)
		{
			Dictionary<string, string> outputDictionary = new Dictionary<string, string>();
			if (!String.IsNullOrEmpty(errMsg))
			{
				outputDictionary.Add("Error", errMsg);
			}
			return outputDictionary;
		}


		/// <summary>
		/// Keys are 1-based positions among the non-empty messages only: ["a", "", "b"] gives {"1":
		/// "a", "2": "b"}.
		/// </summary>
		private static Dictionary<string, string> BuildErrorMessage(List<String> LErrMsg)
		{
			Dictionary<string, string> outputDictionary = new Dictionary<string, string>();
			int count = 0;
			foreach (String strVal in LErrMsg)
			{
				if (!String.IsNullOrEmpty(strVal))
				{
					count++;
					outputDictionary.Add(count.ToString(), strVal);
				}
			}
			return outputDictionary;
		}
	}
}
