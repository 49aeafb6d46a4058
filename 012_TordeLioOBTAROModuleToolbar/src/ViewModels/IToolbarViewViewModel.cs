using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Toolbar.ViewModels
{
    /// <summary>
    /// The view model of the toolbar view.
    /// </summary>
    public interface IToolbarViewViewModel : IViewModel
    {
    }
}
