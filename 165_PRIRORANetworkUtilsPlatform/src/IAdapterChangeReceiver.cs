namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Adapter utils implementing this interface allow address changes noted by the AdapterChangeMonitor
    /// to be updated in their utils object.
    /// </summary>
    public interface IAdapterChangeReceiver
    {
        /// <summary>
        /// Retrieve the unique identifier representing this adapter
        /// </summary>
        string UniqueIdentifier { get; }

        /// <summary>
        /// Retrieve the guid identifier representing this adapter
        /// </summary>
        string GuidStr { get; }

        /// <summary>
        /// Get the connection name for the adapter (i.e. "Local Area Connection")
        /// </summary>
        string ConnectionName { get; }

        /// <summary>
        /// Get the current IP settings on the adapter
        /// </summary>
        IpSettings CurrentIpSettings { get; }

        /// <summary>
        /// Get the current HW Settings of the adapter
        /// </summary>
        HwSettings CurrentHwSettings { get; }

        /// <summary>
        /// A hardware change is occurring.
        /// </summary>
        void HardwareSettingsChanged(HwSettings newHwSettings);

        /// <summary>
        /// An IP change is occurring.
        /// </summary>
        void IpSettingsChanged(IpSettings newIpSettings);
    }
}
