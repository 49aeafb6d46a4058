/*
 * Holds one login session's data as plain settable properties keyed by a long PK, with no logic.
 */
using System;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class LoginSession
    {
        public long PK { get; set; }

        /// <summary>
        /// IsAssignedRoutesDownload and IsRemembered are nullable longs, not bools, so null stays
        /// distinct from zero.
        /// </summary>
        public long? IsAssignedRoutesDownload { get; set; }
        public DateTime? LastLogInTime { get; set; }
        public long? IsRemembered { get; set; }
        public string fn { get; set; }
        public string ln { get; set; }
        public string pwd { get; set; }
        public string sssid { get; set; }
        public string TckID { get; set; }
        public long RouteID { get; set; }
        public string un { get; set; }
        public string devicet { get; set; }
        public long AuthorityLevelID { get; set; }
        /// <summary>
        /// CultureInfo here is a string property, not the System.Globalization type of the same
        /// name.
        /// </summary>
        public string CultureInfo { get; set; }

        public string UserRoleNames { get; set; }

        public string TeamID { get; set; }
    }
}
