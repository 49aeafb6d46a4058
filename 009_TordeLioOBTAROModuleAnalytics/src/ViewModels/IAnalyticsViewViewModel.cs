using Microsoft.Practices.Prism.Regions;
using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Analytics.ViewModels
{
    /// <summary>
    /// The view model of the analytics reports; navigation tells it when its view is shown
    /// (OnNavigatedTo, KeepAlive).
    /// </summary>
    public interface IAnalyticsViewViewModel : IViewModel, INavigationAware, IRegionMemberLifetime
    {
    }
}
