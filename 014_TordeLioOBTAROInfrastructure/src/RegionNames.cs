namespace TordeLio.OBTARO.Infrastructure
{
    public static class RegionNames
    {
        /// <summary>
        /// The Shell's main area, where the login, routes and workspace views are shown.
        /// </summary>
        public const string ContentRegion = "ContentRegion";
    }
}
