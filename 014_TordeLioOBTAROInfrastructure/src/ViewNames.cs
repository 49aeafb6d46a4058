namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Navigation targets: each equals the name the view is registered under in the container.
    /// </summary>
    public static class ViewNames
    {
        public const string MyRoutesView = "MyRoutesView";
    }
}
