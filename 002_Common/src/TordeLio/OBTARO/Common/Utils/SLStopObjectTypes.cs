namespace TordeLio.OBTARO.Common.Utils
{
    /// <summary>
    /// Stop object type ids (StopObjectTypeID): 1 well, 2 meter, 3 tank, 4 equipment.
    /// </summary>
    public enum SLStopObjectTypes
    {
        FETWELLMASTER = 1,
        FETMETERMASTER = 2,
        FETTANKMASTER = 3,
        FETEQUIPMENTMASTER = 4
    }
}
