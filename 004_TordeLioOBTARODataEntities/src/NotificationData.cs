/*
 * Plain record of one notification: message, date kept as text, and user name.
 */
namespace TordeLio.OBTARO.DataEntities
{
	public class NotificationData
	{
		public long PK { get; set; }
		public string NotificationDate { get; set; }
		public string NotificationMessage { get; set; }
		public string Username { get; set; }
	}
}
