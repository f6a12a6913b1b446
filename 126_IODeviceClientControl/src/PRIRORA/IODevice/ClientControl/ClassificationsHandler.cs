using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.ClientControl
{
    /// <summary>
    /// Base of the client handlers that take on a device the server reports at an index. A handler
    /// serves the classifications named by the <see cref="DeviceClassificationAttribute"/>s on its
    /// class, once registered with <see cref="ClassificationHandlerContainer"/>.
    /// </summary>
    public abstract class ClassificationsHandler
    {
        /// <summary>
        /// Takes on the device of the given classification at the index.
        /// </summary>
        /// <returns><c>true</c> if the handler took the device on; otherwise <c>false</c>.</returns>
        public abstract bool HandleClassificationAtIndex(Classification classification, int index);

        /// <summary>
        /// Lets go of the device this handler took on at the index. A handler that builds nothing
        /// has nothing to clear.
        /// </summary>
        public virtual void ClearDeviceAtIndex(int index)
        {
        }
    }
}
