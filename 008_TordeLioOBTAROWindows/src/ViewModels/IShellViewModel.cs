using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTARO.Windows.ViewModels
{
    /// <summary>
    /// The view model of the Shell window.
    /// </summary>
    public interface IShellViewModel : IViewModel
    {
    }
}
