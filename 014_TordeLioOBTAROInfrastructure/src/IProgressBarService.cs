namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Progress display service handed to the routes view model (which only keeps it).
    /// </summary>
    public interface IProgressBarService
    {
    }

    public class ProgressBarService : IProgressBarService
    {
    }
}
