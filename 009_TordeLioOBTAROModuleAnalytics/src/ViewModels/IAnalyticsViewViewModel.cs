using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Analytics.ViewModels
{
    /// <summary>
    /// The view model of the analytics reports.
    /// </summary>
    public interface IAnalyticsViewViewModel : IViewModel
    {
    }
}
