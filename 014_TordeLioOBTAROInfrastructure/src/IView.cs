namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// A view whose view model is its DataContext.
    /// </summary>
    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }
}
