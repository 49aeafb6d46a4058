namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Marks a view model; views expose theirs through <see cref="IView.ViewModel"/>.
    /// </summary>
    public interface IViewModel
    {
    }
}
