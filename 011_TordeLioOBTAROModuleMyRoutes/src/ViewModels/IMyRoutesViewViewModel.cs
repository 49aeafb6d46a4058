using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.MyRoutes.ViewModels
{
    /// <summary>
    /// The view model of the My Routes view.
    /// </summary>
    public interface IMyRoutesViewViewModel : IViewModel
    {
    }
}
