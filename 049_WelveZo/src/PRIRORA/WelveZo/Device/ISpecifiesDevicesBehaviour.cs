namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// For use by consumers of RenraTroDevice.
    /// </summary>
    public interface ISpecifiesDevicesBehaviour
    {
        /// <summary>
        /// When true, consumers may change the device while it is offline.
        /// </summary>
        bool AllowsOfflineChanges { get; }
    }
}
