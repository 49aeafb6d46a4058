using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Responses
{
    /// <summary>
    /// The answer of every BL and REST call. ApiResultHelper fills it: Result only on success,
    /// Errors keyed "Error" (or "1", "2", ... for a list of messages), and the counts for paging.
    /// </summary>
    public class OBTAROApiResult<T>
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public T Result { get; set; }

        public int ResultCount { get; set; }

        public int TotPageCount { get; set; }

        public IDictionary<string, string> Errors { get; set; }
    }
}
