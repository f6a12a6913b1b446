/*
 * Single composed environment that routes network browsing events to the IO device code and shares
 * the ConMon client. Dante-enabled devices that are added or modified go to the imported builder's
 * RebuildPath. Status changes go to DisconnectBitmap for Dante devices and to the SDP device
 * manager for SDP nodes. ConMon client changes are pushed to every imported consumer, and the
 * constructor records the one instance that SortPackage returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using Device = SolteRen.Browsing.Device;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(TempestDanteEnvironment))]
    sealed class StoreSymbolSite : TempestDanteEnvironment, IProvidesConMonClient
    {
        [Import]
        private ReferenceCollectionSymbolSite deviceBuilder;

        [ImportMany]
        private IEnumerable<ViewTreeSymbolSite> conMonClientConsumers;

        
        private SdpDeviceManager sdpDeviceManager;

        [Import]
        private SdpDeviceManager SdpDeviceManager
        {
            get { return sdpDeviceManager; }
            set { sdpDeviceManager = value; }
        }

        private static readonly object instanceLock = new object();
        private static StoreSymbolSite instance;

        /// <summary>
        /// A second construction throws InvalidOperationException; the check and the assignment
        /// share instanceLock, so two concurrent constructions cannot both succeed.
        /// </summary>
        private StoreSymbolSite()
            : base(MeteringServer.Instance)
        {
            lock (instanceLock)
            {
                if (instance != null)
                {
                    throw new InvalidOperationException(this.GetType() + " has already been initialised");
                }

                instance = this;
            }
        }

        /// <summary>
        /// Asserts that construction has happened; a read before then fails the assert.
        /// </summary>
        internal static StoreSymbolSite SortPackage
        {
            get
            {
                lock (instanceLock)
                {
                    PriroraAssert.Assert(instance != null, "IODeviceDanteEnvironment Instance used before construction.");
                    return instance;
                }
            }
        }

        /// <summary>
        /// Configuration is checked first; when it disables metering the base value is not
        /// consulted.
        /// </summary>
        public override bool MeteringIsEnabled
        {
            get
            {
                if (!EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled)
                {
                    return false;
                }

                return base.MeteringIsEnabled;
            }
        }

        protected override bool BrowseForSdps
        {
            get { return EnvironmentConfigurationSpecifier.Instance.BrowseForSdps; }
        }

        /// <summary>
        /// Each consumer receives the current client, which may be null, while ClientAvailable is
        /// raised only for a non-null client.
        /// </summary>
        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            foreach (ViewTreeSymbolSite consumer in conMonClientConsumers)
            {
                consumer.IncreaseSolution(DanteAPI.ConMonClient);
            }

            if (DanteAPI.ConMonClient != null)
            {
                clientAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        private EventHandler clientAvailable;

        PRIRORA.DanteDotNet.ConMon.Client IProvidesConMonClient.Client
        {
            get { return DanteAPI.ConMonClient; }
        }

        /// <summary>
        /// Lock-free add and remove: the new delegate is built from a snapshot and stored only if
        /// the field still holds that snapshot, otherwise the loop retries. Example: two threads
        /// both read null; the first exchange stores its handler, the second sees a changed field,
        /// rereads and combines with it, so neither handler is lost.
        /// </summary>
        public event EventHandler ClientAvailable
        {
            add
            {
                EventHandler evt;
                EventHandler newEvent;
                do
                {
                    evt = clientAvailable;
                    newEvent = (EventHandler) Delegate.Combine(evt, value);
                } while (Interlocked.CompareExchange(ref clientAvailable, newEvent, evt) != evt);
            }
            remove
            {
                EventHandler evt;
                EventHandler newEvent;
                do
                {
                    evt = clientAvailable;
                    newEvent = (EventHandler) Delegate.Remove(evt, value);
                } while (Interlocked.CompareExchange(ref clientAvailable, newEvent, evt) != evt);
            }
        }

        /// <summary>
        /// Reports DanteAPI.ConMonClientExists rather than testing Client for null.
        /// </summary>
        bool IProvidesConMonClient.ClientIsAvailable
        {
            get { return DanteAPI.ConMonClientExists; }
        }

        private bool IsDanteDevice(Device device)
        {
            return device.IsDanteEnabled;
        }

        protected override void ProcessNodeAdded(NetworkNode node)
        {
            base.ProcessNodeAdded(node);

            Device device = node as Device;
            if (device != null && IsDanteDevice(device))
            {
                deviceBuilder.RebuildPath(device);
            }
        }
        protected override void ProcessNodeModified(NetworkNode node)
        {
            base.ProcessNodeModified(node);

            Device device = node as Device;
            if (device != null && IsDanteDevice(device))
            {
                deviceBuilder.RebuildPath(device);
            }
        }

        /// <summary>
        /// Base processing runs first; non-Dante devices are then ignored, and nodes that are not
        /// devices are passed on only when they are Sdp nodes.
        /// </summary>
        protected override void ProcessNodeNetworkStatusChanged(NetworkNode node, NodeNetworkStatus nodeNetworkStatus)
        {
            base.ProcessNodeNetworkStatusChanged(node, nodeNetworkStatus);
         
            Device device = node as Device;
            if (device != null)
            {
                if (IsDanteDevice(device))
                {
                    deviceBuilder.DisconnectBitmap(device, nodeNetworkStatus);
                }
            }
            else
            {
                Sdp sdp = node as Sdp;
                if (sdp != null)
                {
                    SdpDeviceManager.UpdateOrBuildSdpDevice(sdp, nodeNetworkStatus);
                }
            }
        }
    }
}
