/*
 * Filters WMI USB events received through the shared PartitionListStubLoader singleton down to
 * those whose vendor and product IDs match the two constants. It raises childUrl only when the
 * state the loader reports differs from the previous one. The constructor passes OnUsbEvent to the
 * loader, and UnregisterEditor passes the same handler to another loader method; lastState is the
 * only state kept between events.
 */
using System;
using System.Management;
using PRIRORA.UtilsLib;

namespace PRIRORA.FtdiComms
{
    /// <summary>
    /// Handles device plug/unplug events
    /// </summary>
    public sealed class ActivityTreeRegistryTree
    {
        #region USBEvents

        private const int VendorId = 0x403;
        private const int ProductId = 0x6001;

        /// <summary>
        /// Starts at Initial, so the first matching event that reports any other state raises
        /// childUrl; a matching event that repeats the previous state is dropped.
        /// </summary>
        private PartitionListStubLoader.WindowTypeStubLoader lastState = PartitionListStubLoader.WindowTypeStubLoader.Initial;

        /// <summary>
        /// Init handler
        /// </summary>
        public ActivityTreeRegistryTree()
        {
            Singleton<PartitionListStubLoader>.Instance.DisposeDriveAndTestStream(OnUsbEvent);
        }

        /// <summary>
        /// Clean-up handler
        /// </summary>
        public void UnregisterEditor()
        {
            Singleton<PartitionListStubLoader>.Instance.ShowFunctionAndTestStream(OnUsbEvent);
        }

        private void OnUsbEvent(object sender, EventArrivedEventArgs e)
        {
            if (!IsFtdiDevice(e))
            {
                return;
            }

            var actual = Singleton<PartitionListStubLoader>.Instance.RegisterAspectAndTestStream(e);
            if (actual == lastState)
            {
                return;
            }
            lastState = actual;

            OnDeviceChanged(e);
        }

        /// <summary>
        /// Both IDs come back from the loader through out parameters; an event passes only when
        /// both equal the constants, so the right vendor with another product is ignored.
        /// </summary>
        private static bool IsFtdiDevice(EventArrivedEventArgs e)
        {
            int vendorId;
            int productId;
            Singleton<PartitionListStubLoader>.Instance.BatchBuildComponentAndTestStream(e, out vendorId, out productId);
            return vendorId == VendorId && productId == ProductId;
        }

        /// <summary>
        /// Fires when a device is added or removed
        /// </summary>
        public event EventHandler<EventArrivedEventArgs> childUrl;

        #endregion USBEvents

        #region Implementation

        /// <summary>
        /// Fires the device connected event
        /// </summary>
        private void OnDeviceChanged(EventArrivedEventArgs e)
        {
            // Copying the delegate to a local before the null test keeps a handler removed on
            // another thread from leaving the call target null.
            var eventHandler = childUrl;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        #endregion Implementation
    }
}
