/*
 * Holds one user's login record as plain settable properties with no logic: username, first and
 * last name, Password and SessionID strings, configuration, culture and role text, last login
 * time, and several nullable long values. TeamID is a string here, unlike the long IDs elsewhere.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class LoginInfo
    {
        public long PK { get; set; }
        public System.Nullable<long> IsAssignedRoutesDownload { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Password { get; set; }
        public string SessionID { get; set; }
        public string TckID { get; set; }
        public string Username { get; set; }
        public string Config { get; set; }   
        public System.Nullable<DateTime> LastLogInTime { get; set; }
        public System.Nullable<long> IsRemembered { get; set; }
        public System.Nullable<long> AuthorityLevelID { get; set; }
        public string CultureInfo { get; set; }
        public string UserRoleNames { get; set; }
        public string TeamID { get; set; }
    }
}
