using FTD2XX_NET;

namespace PRIRORA.FtdiComms
{
    /// <summary>
    /// Helper class for Ftdi devices
    /// </summary>
    public sealed class ActivatorSetRegistryTree
    {
        /// <summary>
        /// Never changes for the lifetime of the class, ok to use a static handle and speed things up
        /// Instance is null if driver is not supported, check the driver path before instantiating it.
        /// </summary>
        private static readonly FTDI ftdi;

        /// <summary>
        /// The driver check runs once per process, so a driver installed later is not picked up and
        /// ftdi stays null.
        /// </summary>
        static ActivatorSetRegistryTree()
        {
            if (AssistantListRegistryTree.DetachBookmark)
            {
                ftdi = new FTDI();
            }
        }

        /// <summary>
        /// Lock for device enumeration
        /// </summary>
        private static readonly object listLock = new object();

        #region Public API

        /// <summary>
        /// Lists the attached devices
        /// </summary>
        /// <returns>Status of the enumeration</returns>
        public FTDI.FT_STATUS DetachBookmark(out FTDI.FT_DEVICE_INFO_NODE[] devices)
        {
            // This check repeats the static one at call time and tests the handle, so ftdi is never
            // dereferenced when the constructor left it null.
            if (!AssistantListRegistryTree.DetachBookmark || ftdi == null)
            {
                devices = new FTDI.FT_DEVICE_INFO_NODE[0];
                return FTDI.FT_STATUS.FT_OTHER_ERROR;
            }

            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(listLock, ref locked);

                var numDevices = 0u;
                var retVal = ftdi.GetNumberOfDevices(ref numDevices);
                // An empty array is returned on zero devices, or on a failed count, so callers
                // never receive null.
                devices = new FTDI.FT_DEVICE_INFO_NODE[numDevices];
                if (numDevices <= 0u)
                {
                    return retVal;
                }

                // The list is fetched under the lock so concurrent callers cannot interleave the
                // count and list calls.
                retVal = ftdi.GetDeviceList(devices);
                if (retVal != FTDI.FT_STATUS.FT_OK)
                {
                    return retVal;
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(listLock);
                }
            }

            return FTDI.FT_STATUS.FT_OK;
        }

        #endregion Public API
    }
}
