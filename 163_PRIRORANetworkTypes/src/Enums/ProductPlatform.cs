namespace PRIRORA.NetworkTypes.Enums
{
    /// <summary>
    /// Product platforms for console computing devices
    /// </summary>
    public enum ProductPlatform
    {
        /// <summary>Unknowm/no product spesified</summary>
        Unknowm = 0,
        
        /// <summary>LIVE Console DSP Unit</summary>
        LiveConsole,
        
        /// <summary>Broadcast Console DSP Unit</summary>
        BroadcastConsole,

        /// <summary>
        /// Added after the DSP units so the values before it keep their numbers.
        /// </summary>
        BroadcastMeterbridge,
    }
}
