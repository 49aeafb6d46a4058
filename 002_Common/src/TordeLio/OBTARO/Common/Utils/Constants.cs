namespace TordeLio.OBTARO.Common.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Deviation flag that a manual reading carries in ShouldSync. The values stay clear of the
        /// 0/1 that ShouldSync otherwise holds.
        /// </summary>
        public enum DEVIATION
        {
            TOO_HIGH = 2,
            LOW = 3
        }
    }
}
