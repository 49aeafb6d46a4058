using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>The workspace view model as the module registers it in the container.</summary>
    public interface IWorkspaceViewViewModel : IViewModel
    {
    }
}
