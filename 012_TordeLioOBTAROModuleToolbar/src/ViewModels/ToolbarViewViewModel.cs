using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Toolbar.ViewModels
{
    /// <summary>
    /// Steps through the stops and objects of the Workspace: each method sends the same Messenger
    /// token the Shell's navigation commands send, and the Workspace moves its selection on it.
    /// </summary>
    public class ToolbarViewViewModel : IToolbarViewViewModel
    {
        public void GoToPrevStop()
        {
            Messenger.Default.Send<string>("PrevStopNavigate", "PrevStopNavigate");
        }

        public void GoToPrevObj()
        {
            Messenger.Default.Send<string>("PrevObjNavigate", "PrevObjNavigate");
        }

        public void GoToNextStop()
        {
            Messenger.Default.Send<string>("NextStopNavigate", "NextStopNavigate");
        }

        public void GoToNextObj()
        {
            Messenger.Default.Send<string>("NextObjNavigate", "NextObjNavigate");
        }
    }
}
