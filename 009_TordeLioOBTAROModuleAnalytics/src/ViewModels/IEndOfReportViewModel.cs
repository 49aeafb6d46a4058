using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Analytics.ViewModels
{
    /// <summary>
    /// The view model of the end-of-route report.
    /// </summary>
    public interface IEndOfReportViewModel : IViewModel
    {
    }
}
