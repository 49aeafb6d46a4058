/*
 * Business layer for routes that sits between callers and RouteDAL. Each operation may check its
 * input, then calls one DAL method and wraps the data, count or flag it gets back in an
 * OBTAROApiResult built by ApiResultHelper.GetResult. When an input check fails, the method
 * returns a failed result, carrying the collected messages where there are any, without touching
 * the DAL. Exceptions caught around the DAL call come back as failed results with the exception
 * attached. Delete forwards to DeleteMany, and the private Validate helpers serve Create,
 * CreateMany, Update and GetRoute. No state is kept between calls, and each DAL call goes through
 * a RouteDAL created in the same method.
 */
using TordeLio.OBTARO.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using SCommonUtils = TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;


namespace TordeLio.OBTARO.BL.Impls
{
  /// <summary>
  /// Each public method builds a fresh RouteDAL and turns its outcome, including any exception from
  /// the DAL, into an OBTAROApiResult instead of letting it propagate.
  /// </summary>
  public class RouteBL : IRouteManagementBL
  {
    #region Create individual Route
    /// <summary>
    /// Validate input and create Route.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public OBTAROApiResult<Route> Create(Route obj)
    {
      // Validation runs inside the try here, so unlike CreateMany an exception thrown while
      // checking reaches the catch and becomes a failed result.
      OBTAROApiResult<Route> result = null;
      Route resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        //validate it
        ValidationDetailedInfo valinfo = ValidateCreateInput(obj);
        if (valinfo.Result == true)
        {
          //Create 
          resultData = dal.Create(obj);
          // Only this success path passes 1 rather than 0 as the last GetResult argument.
          result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 1);
        }
        else
          result = ApiResultHelper.GetResult(false, string.Empty, valinfo.LErrorMsg, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        // Here ex.Message also goes in as the second argument, where the other methods pass
        // string.Empty.
        result = ApiResultHelper.GetResult(false, ex.Message, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Create Many Routes
    /// <summary>
    /// Creates many Routes
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public OBTAROApiResult<IEnumerable<Route>> CreateMany(IEnumerable<Route> objs)
    {
      OBTAROApiResult<IEnumerable<Route>> result = null;
      IEnumerable<Route> resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      //validate it
      ValidationDetailedInfo valinfo = ValidateCreateInput(objs);

      // When validation fails the DAL is never called, and resultData stays null in the returned
      // result alongside the collected messages.
      List<string> errMsgs = null;
      if (!valinfo.Result)
      {
        errMsgs = valinfo.LErrorMsg;
        result = ApiResultHelper.GetResult(false, string.Empty, errMsgs, resultData, 0, 0);
        return result;
      }

      // Validation has already run outside this try, so only errors raised by dal.CreateMany are
      // turned into a failed result here.
      try
      {
        //Create 
        resultData = dal.CreateMany(objs);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region GetRoute
    public OBTAROApiResult<Route> GetRoute(RequestContext reqCxt)
    {
      OBTAROApiResult<Route> result = null;
      Route resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      //validate it
      ValidationDetailedInfo valinfo = ValidateInput(reqCxt);

      // GetRoute checks only reqCxt.RouteID: a missing or negative id rejects the call, while 0
      // passes.
      List<string> errMsgs = null;
      if (!valinfo.Result)
      {
        errMsgs = valinfo.LErrorMsg;
        result = ApiResultHelper.GetResult(false, string.Empty, errMsgs, resultData, 0, 0);
        return result;
      }

      try
      {
        //GetRoute 
        resultData = dal.GetRoute(reqCxt);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region GetRoutes
    /// <summary>
    /// No input check here: reqCxt, even when null, goes straight to dal.GetRoutes, and any
    /// exception it raises becomes a failed result.
    /// </summary>
    public OBTAROApiResult<IEnumerable<Route>> GetRoutes(RequestContext reqCxt)
    {
      OBTAROApiResult<IEnumerable<Route>> result = null;
      IEnumerable<Route> resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        //GetRoutes 
        resultData = dal.GetRoutes(reqCxt);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Update Many Routes
    /// <summary>
    /// Validate and Update Many Routes.
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public OBTAROApiResult<IEnumerable<Route>> Update(IEnumerable<Route> objs)
    {
      OBTAROApiResult<IEnumerable<Route>> result = null;
      IEnumerable<Route> resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      //validate it
      ValidationDetailedInfo valinfo = ValidateCreateInput(objs);

      // Update reuses the create validation, so every route must carry a RouteID of 0 or more, and
      // the messages name the failing positions.
      List<string> errMsgs = null;
      if (!valinfo.Result)
      {
        errMsgs = valinfo.LErrorMsg;
        result = ApiResultHelper.GetResult(false, string.Empty, errMsgs, resultData, 0, 0);
        return result;
      }

      try
      {
        //Update 
        resultData = dal.Update(objs);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region (PartialUpdate)Update Many Routes
    /// <summary>
    /// Partially Update Many Routes.
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public OBTAROApiResult<IEnumerable<Route>> UpdatePartial(IEnumerable<Route> objs)
    {
      // Unlike Update, no RouteID check runs before the partial update, so the sequence is handed
      // to the DAL as given.
      OBTAROApiResult<IEnumerable<Route>> result = null;
      IEnumerable<Route> resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        //Update 
        resultData = dal.UpdatePartial(objs);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Update One Route
    /// <summary>
    /// Update One Route.
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public OBTAROApiResult<Route> Update(Route objs)
    {
      // Single-route Update skips validation and passes the route to the DAL unchanged.
      OBTAROApiResult<Route> result = null;
      Route resultData = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        //Update 
        resultData = dal.Update(objs);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultData, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultData, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Delete One Route
    /// <summary>
    /// Validate and delete one Route.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public OBTAROApiResult<int> Delete(int obj)
    {
      OBTAROApiResult<int> result = null;
      OBTAROApiResult<int> resultCnt = null;
      IList<int> objs = null;

      // A negative id fails at once, with -1 as the data and no message. An id of 0 or more goes
      // on to DeleteMany as a one-element list.
      if (obj < 0)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, string.Empty, -1, 0, 0);
        return result;
      }

      try
      {
        objs = new List<int>();
        objs.Add(obj);
        resultCnt = DeleteMany(objs);
        // DeleteMany already catches its own exceptions, so its result, including the count and
        // the success flag, is passed up as is.
        result = resultCnt;
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultCnt.Result, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Delete Many Routes
    /// <summary>
    /// Validate and Delete Multiple Routes
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs)
    {
      OBTAROApiResult<int> result = null;
      IRouteManagementDAL dal = new RouteDAL();
      // Callers get -1 back when validation fails or dal.Delete throws; otherwise they get the
      // count returned by dal.Delete.
      int resultCnt = -1; 

      //validate it
      ValidationDetailedInfo valinfo = ValidationUtils.ValidateDeleteInput(objs);

      // ValidationUtils.ValidateDeleteInput decides which id lists are refused, and its messages
      // are passed back unchanged.
      List<string> errMsgs = null;
      if (!valinfo.Result)
      {
        errMsgs = valinfo.LErrorMsg;
        result = ApiResultHelper.GetResult(false, string.Empty, errMsgs, resultCnt, 0, 0);
        return result;
      }

      try
      {
        //delete 
        resultCnt = dal.Delete(objs);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, resultCnt, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, resultCnt, 0, 0);
      }

      return (result);
    }
    #endregion

    #region Validation
    /// <summary>
    /// Validate Input. 
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Route> objs)
    {
      // For a null sequence Result is never set here, so the caller sees whatever a new
      // ValidationDetailedInfo starts with.
      ValidationDetailedInfo result = new ValidationDetailedInfo();

      if (objs != null)
      {
        result.Result = true;

        List<string> valErrors = new List<string>();

        // idx counts from 0 and is appended to the message. With three routes where only the third
        // lacks a RouteID, the single message ends in 2.
        int idx = 0;
        foreach (Route obj in objs)
        {
          // A null RouteID makes the lifted comparison RouteID < 0 false, so HasValue is tested
          // separately to reject it; 0 is accepted.
          if (!obj.RouteID.HasValue || obj.RouteID < 0)
            valErrors.Add(Properties.Resources.BL_InvalidRouteIdAtIdxTxt + idx.ToString());

          idx++;
        }
        // Result flips to false only when at least one route failed, and then LErrorMsg holds
        // every collected message.
        if (valErrors.Count > 0)
        {
          result.Result = false;
          result.LErrorMsg = valErrors;
        }
      }
      return result;
    }
    #endregion

    /// <summary>
    /// Single-route version of the check above, and its message carries no index. As with the
    /// sequence version, a null argument leaves Result unset.
    /// </summary>
    private ValidationDetailedInfo ValidateCreateInput(Route obj)
    {
      ValidationDetailedInfo result = new ValidationDetailedInfo();

      if (obj != null)
      {
        result.Result = true;

        List<string> valErrors = new List<string>();

        if (!obj.RouteID.HasValue || obj.RouteID < 0)
          valErrors.Add(Properties.Resources.BL_InvalidRouteIdTxt);

        if (valErrors.Count > 0)
        {
          result.Result = false;
          result.LErrorMsg = valErrors;
        }
      }
      return result;
    }


    /// <summary>
    /// Applies the same RouteID rule to the request context used by GetRoute: null or negative
    /// fails, 0 and above pass.
    /// </summary>
    private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
    {
      ValidationDetailedInfo result = new ValidationDetailedInfo();

      if (reqCxt != null)
      {
        result.Result = true;

        List<string> valErrors = new List<string>();

        if (!reqCxt.RouteID.HasValue || reqCxt.RouteID < 0)
          valErrors.Add(Properties.Resources.BL_InvalidRouteIdTxt);

        if (valErrors.Count > 0)
        {
          result.Result = false;
          result.LErrorMsg = valErrors;
        }
      }
      return result;
    }


    #region DeleteReadingsForRoute
    public OBTAROApiResult<bool> DeleteReadingsForRoute(long routeID)
    {
      OBTAROApiResult<bool> result = null;
      IRouteManagementDAL dal = new RouteDAL();

      // Negative ids fail without reaching the DAL and without a message. Below, success means
      // only that the DAL call finished without throwing.
      if (routeID < 0)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, string.Empty, false, 0, 0);
        return result;
      }

      try
      {
        // Any value the DAL call might produce is not used; the result data is simply true.
        dal.DeleteRouteReadings(routeID);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0,0);
      }
      catch(Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, false, 0, 0);
      }
      return (result);
    }
    #endregion

    #region SetCountsForSubReadings
    public OBTAROApiResult<bool> SetCountsForSubReadings(long routeID)
    {
      OBTAROApiResult<bool> result = null;
      IRouteManagementDAL dal = new RouteDAL();

      // Same guard as DeleteReadingsForRoute: a negative id stops here with false as the data.
      if (routeID < 0)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, string.Empty, false, 0, 0);
        return result;
      }

      try
      {
        dal.SetCountsForSubReadings(routeID);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, false, 0, 0);
      }
      return (result);
    }
    #endregion

    #region SetParentRdngTypeInAttrInfo
    /// <summary>
    /// This method takes no route id, so there is no input check. The DAL call either completes,
    /// giving true, or throws, giving false with the exception.
    /// </summary>
    public OBTAROApiResult<bool> SetParentRdngTypeInAttrInfo()
    {
      OBTAROApiResult<bool> result = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        dal.SetParentRdngTypeInAttrInfo();
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, false, 0, 0);
      }
      return (result);
    }
    #endregion

    #region DeleteRouteMeta
    public OBTAROApiResult<bool> DeleteRouteMeta(long routeID)
    {
      OBTAROApiResult<bool> result = null;
      IRouteManagementDAL dal = new RouteDAL();

      // Same negative-id guard as the other per-route operations; 0 is allowed through to the DAL.
      if (routeID < 0)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, string.Empty, false, 0, 0);
        return result;
      }

      try
      {
        dal.DeleteRouteMeta(routeID);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, false, 0, 0);
      }
      return (result);
    }
    #endregion

    #region PruneSQLiteForOlderRoutes
    public OBTAROApiResult<bool> PruneSQLiteForOlderRoutes(IEnumerable<long> routeIDs)
    {
      OBTAROApiResult<bool> result = null;
      IRouteManagementDAL dal = new RouteDAL();

      try
      {
        // The ids are joined into one parenthesised, comma-separated string, so 3, 7 and 12 become
        // (3,7,12). Aggregate throws InvalidOperationException on an empty sequence, and a null
        // routeIDs makes Select throw. Both cases land in the catch as a failed result.
        var routeIDsToPrune = String.Format("({0})", routeIDs.Select(x => x.ToString()).Aggregate((x, y) => x + "," + y));
        // The DAL receives the whole list as that single string rather than one call per route.
        dal.DeleteMultipleRouteReadings(routeIDsToPrune);
        result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 0);
      }
      catch (Exception ex)
      {
        result = ApiResultHelper.GetResult(false, string.Empty, ex, false, 0, 0);
      }
      return (result);
    }
    #endregion

  }
}
