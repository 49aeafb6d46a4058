/*
 * Holds five token fields as strings; expires_in stays text, so any time arithmetic needs parsing
 * first.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class ADFSLoginToken
    {
        public string id_token { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string expires_in { get; set; }
        public string token_type { get; set; }
    }
}
