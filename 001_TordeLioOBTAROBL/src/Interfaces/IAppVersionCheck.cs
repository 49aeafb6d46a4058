/*
 * Declares one call that returns version details as a dictionary of untyped values keyed by
 * string.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IAppVersionCheck
    {
        IDictionary<string, object> GetLatestVersionDetails();
    }
}
