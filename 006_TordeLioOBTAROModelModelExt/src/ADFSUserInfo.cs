/*
 * Plain data holder for a user's name parts, nullable authority level, sssID and role names, with
 * no logic.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class ADFSUserInfo
    {
        public string userName { get; set; }

        public string fname { get; set; }

        public string lname { get; set; }

        public long? authorityLevelID { get; set; }

        public string sssID { get; set; }

        public string userRoleNames { get; set; }
    }
}
