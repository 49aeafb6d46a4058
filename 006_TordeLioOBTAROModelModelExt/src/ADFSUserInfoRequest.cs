/*
 * Carries a user name, two token strings and a device type together as one request payload, with
 * no logic.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class ADFSUserInfoRequest
    {
        public string userName { get; set; }

        public string idToken { get; set; }

        public string accessToken { get; set; }

        public string deviceType { get; set; }
    }
}
