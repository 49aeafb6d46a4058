// Stand-in for Microsoft.Office.Interop.Outlook (Outlook's COM interop), which no NuGet package
// serves and which exists only on Windows with Outlook installed. It holds only the members that
// 002's EmailUtils calls. It cannot send mail: CreateItem gives a MailItem whose Display shows
// nothing.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlImportance
    {
        olImportanceHigh = 2
    }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public OlImportance Importance { get; set; }

        public Attachments Attachments { get; } = new Attachments();

        /// <summary>
        /// Outlook would open the compose window here; the stand-in has none to show.
        /// </summary>
        public void Display(object Modal)
        {
        }
    }

    public class Attachments
    {
        public void Add(object Source, object Type, object Position, object DisplayName)
        {
        }
    }
}
