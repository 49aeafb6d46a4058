namespace TordeLio.OBTAROModule.Analytics.Model
{
    /// <summary>
    /// A parameter whose name contains "Date" is a date; every other one is an ID.
    /// </summary>
    public enum ParamTypes
    {
        Date,
        ID
    }
}
