/*
 * Bundles four per-user settings, three flags and one integer range, with no logic of their own.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class CommonUserCheckInfo
    {
        public bool IsMobileAdminUser { get; set; }

        public bool IsEditRestrictionEnabled { get; set; }

        public int EditDateRange { get; set; }

        public bool IsTicketGaugeCopyAllowed { get; set; }
    }
}
