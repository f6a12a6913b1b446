namespace TempestDante.Metering
{
    /// <summary>
    /// Holds the meter configuration shared by all Dante meter clients.
    /// </summary>
    sealed class PartitionTypePartitionOptions
    {
        public const PRIRORA.NetworkTypes.MeterDomain activeSession = PRIRORA.NetworkTypes.MeterDomain.DanteSingleDevice;

        /// <summary>
        /// This value and the slot count below are passed to the MeteringProfile constructor; 8192
        /// slots cover uids 0 through 8191.
        /// </summary>
        public const short parentLock = 1;

        public const int optionsCache = 8192;

        readonly PRIRORA.MeterSlotsLib.MeterValuesCache valuesPosition;

        
        internal PartitionTypePartitionOptions()
        {
            // Every instance registers the same static profile with the meter slots API and keeps
            // the values cache it returns.
            valuesPosition = PRIRORA.MeterSlotsLib.MeterSlots.RegisterMetering(OptionsCachePartitionOptions);
        }
        #region Dante generic meter configuration

        /// <summary>
        /// Configuration of our Dante sessions, registered with the common meter slots API.
        /// </summary>
        readonly static PRIRORA.MeterSlotsLib.MeteringProfile OptionsCachePartitionOptions = new PRIRORA.MeterSlotsLib.MeteringProfile(activeSession, parentLock, optionsCache, 1)
        {
            SignalFormat = PRIRORA.MeterSlotsLib.SignalFormat.ConvertApp,

            LatchOverloads = true,
        };



        /// <summary>
        /// Gets a reference to the generic per-client meter configuration.
        /// </summary>
        public PRIRORA.MeterSlotsLib.MeterValuesCache DisposeFunction
        {
            get { return valuesPosition; }
        }

        #endregion
    }
}
