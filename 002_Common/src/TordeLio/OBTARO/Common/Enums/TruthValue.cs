namespace TordeLio.OBTARO.Common.Enums
{
    /// <summary>
    /// Flags kept as 0/1 numbers (e.g. IsDeleted).
    /// </summary>
    public enum TruthValue
    {
        False = 0,
        True = 1
    }

    /// <summary>
    /// ReadingType.IsCustom: 0 for the built-in reading types, 1 for custom ones.
    /// </summary>
    public enum ReadingTypeSource
    {
        System = 0,
        Custom = 1
    }
}
