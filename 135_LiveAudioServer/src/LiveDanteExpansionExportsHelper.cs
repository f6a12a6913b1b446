/*
 * Provides three small composition exports for the Live Dante Expansion environment. The requester
 * asks for global Tx buffering exactly while a snapshot is being recalled, by following the static
 * snapshot reporter's change event. The specifier answers environment settings with constants. The
 * conflict resolver turns route and settings transfer failures into status-bar warnings.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class DanteLdeGlobalPriroraConnectionMonitoringRequester : IRequestsGlobalRenraTroTxBuffering {
        /// <summary>
        /// False until the first SnapshotIsBeingRecalledChanged arrives, even if a recall is
        /// already under way at construction.
        /// </summary>
        private bool requestedState;
        private EventHandler requestedStateChanged;

        /// <summary>
        /// The subscription is to a static event, so the reporter holds this instance for as long
        /// as the subscription lasts.
        /// </summary>
        private DanteLdeGlobalPriroraConnectionMonitoringRequester() {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += SnapshotRecallStateReporter_SnapshotIsBeingRecalledChanged;
        }

        public bool RequestedState {
            get { return requestedState; }
            private set {
                // Equal values are dropped, so RequestedStateChanged only fires on a real flip.
                if (requestedState == value) { return; }
                requestedState = value;
                OnRequestedStateChanged();
            }
        }

        /// <summary>
        /// Uses the same CompareExchange retry loop as the other event accessors, so a subscriber
        /// added concurrently is never overwritten by a stale read.
        /// </summary>
        public event EventHandler RequestedStateChanged {
            add {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = requestedStateChanged;
                    handler = assumed + value;
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref requestedStateChanged, handler, assumed));
            }
            remove {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = requestedStateChanged;
                    handler = assumed - value;
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref requestedStateChanged, handler, assumed));
            }
        }

        private void OnRequestedStateChanged() {
            // Reads the field once into a local, so a handler removed on another thread between the
            // check and the call cannot leave it null.
            EventHandler handler = requestedStateChanged;
            if (handler != null) { handler(this, EventArgs.Empty); };
        }

        private void SnapshotRecallStateReporter_SnapshotIsBeingRecalledChanged(object sender, EventArgs e) {
            // Copies the reporter's current value rather than toggling, so a repeated event cannot
            // invert the state.
            RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
        }
    }

    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class PreferenceChannelFeaturesSpecifier : ISpecifiesEnvironmentConfiguration {
        /// <summary>
        /// These are constant answers with nothing read from configuration, so they cannot change
        /// at run time.
        /// </summary>
        public bool MeteringIsEnabled { get { return false; } }
        public bool HeavyweightController { get { return true; } }
        public bool BrowseForSdps { get { return false; } }
    }

    [Export(typeof(IHandlesAssignmentConflicts))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConflictResolver : IHandlesAssignmentConflicts {
        #region IHandlesAssignmentConflicts Members

        /// <summary>
        /// Reports the failure as a standard-duration warning naming the route, the device and the
        /// result description. Nothing is retried here.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier addressedRoute, Result result, PRIRORA.TempestDante.IODevice.DanteDeviceDriver assignableDevice) {
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs($@"Failed to transfer route to {addressedRoute} {assignableDevice.Name}: {result.ToDescription()}.", MsgAssignerArgs.StatusMessageDuration.Standard, Guid.Empty));
        }

        /// <summary>
        /// Only the device name is reported. The message does not say which settings failed.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings assignableDeviceSettings, PRIRORA.TempestDante.IODevice.DanteDeviceDriver assignableDevice) {
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs($@"Failed to transfer all settings to {assignableDevice.Name}.", MsgAssignerArgs.StatusMessageDuration.Standard, Guid.Empty));
        }
        #endregion
    }
}
