namespace PRIRORA.IODevice
{
    /// <summary>
    /// Specifies sample rates as integers.
    /// </summary>
    public enum StoreSettings
    {
        // Summary:
        //     44,1 kHz
        childHandler = 44100,
        //
        // Summary:
        //     48 kHz
        sessionPosition = 48000,
        //
        // Summary:
        //     88,2 kHz
        idInstance = 88200,
        //
        // Summary:
        //     96 kHz
        userDataAvailable = 96000,
        //
        // Summary:
        //     176,4 kHz
        containerInstance = 176400,
        //
        // Summary:
        //     192 kHz
        nameHandle = 192000,
    }
}
