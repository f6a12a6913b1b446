namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// signal format of a meter group
    /// </summary>
    public enum PackageSiteServerLayout
    {
        nextPropStore = 0,

        /// <summary>
        /// syncObjectCache takes the value 1, following nextPropStore at 0.
        /// </summary>
        syncObjectCache
    }
}
