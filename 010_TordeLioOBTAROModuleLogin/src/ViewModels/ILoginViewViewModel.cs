using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Login.ViewModels
{
    /// <summary>
    /// The view model shared by the login, forgot-password and reset-password views.
    /// </summary>
    public interface ILoginViewViewModel : IViewModel
    {
    }
}
