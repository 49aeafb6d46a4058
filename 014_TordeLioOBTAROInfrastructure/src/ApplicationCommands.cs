using Microsoft.Practices.Prism.Commands;

namespace TordeLio.OBTARO.Infrastructure
{
    public static class ApplicationCommands
    {
        private static readonly CompositeCommand _navigateCommand = new CompositeCommand();

        /// <summary>
        /// Navigation request from anywhere: the parameter is a Tuple&lt;string, object&gt; of region
        /// name and view Uri. The Shell registers the command that performs it.
        /// </summary>
        public static CompositeCommand NavigateCommand
        {
            get { return _navigateCommand; }
        }
    }
}
