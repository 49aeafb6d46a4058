/*
 * Fetches the full set of Teams records through a TeamManagementDAL created for this one call and
 * wraps them in an OBTAROApiResult; an exception becomes a failed result instead of propagating.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    using System;    
    using TordeLio.OBTARO.DAL;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;    
    using System.Collections.Generic;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;

    public class TeamsManagementBL
    {
        public OBTAROApiResult<IEnumerable<Teams>> GetMany()
        {
            OBTAROApiResult<IEnumerable<Teams>> _apiResult = null;
            IEnumerable<Teams> _objs = null;

           ITeamsManagementDAL _dal = new TeamManagementDAL();

            try
            {
                _objs = _dal.GetMany();
    
                _apiResult = ApiResultHelper.GetResult<IEnumerable<Teams>>(true, string.Empty,string.Empty, _objs, 0, 0);
            }
            catch (Exception ex)
            {
               
                // If the DAL call throws, _objs is still null, so the failed result carries the
                // exception and no data.
                _apiResult = ApiResultHelper.GetResult<IEnumerable<Teams>>(false, string.Empty,ex, _objs, 0, 0);
            }

            return _apiResult;
        }


    }
}
