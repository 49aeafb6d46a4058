namespace TordeLio.OBTARO.Common
{
    /// <summary>
    /// ColorCode values of a reading row: 1 green, 4 red.
    /// </summary>
    public enum Colors
    {
        Green = 1,
        Red = 4
    }
}
