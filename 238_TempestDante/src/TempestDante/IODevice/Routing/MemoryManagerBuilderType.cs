/*
 * Keeps, for each registered routing device that has valid channels, a snapshot of its Dante audio
 * sources and dests, plus maps from each Tx and Rx channel to the wrapper created for it.
 * Registration and changes of HasValidChannels rebuild the snapshot and raise containerInstance;
 * deregistration or loss of valid channels removes the snapshot and its channel entries and
 * disposes it. Every read and write of the three maps happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(SelectionManagerBuilderType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MemoryManagerBuilderType : RoutingDevicesConfigComponent, SelectionManagerBuilderType
    {
        private readonly object categoryCollection = new Object();
        /// <summary>
        /// One snapshot per device; a rebuild replaces the entry for that device.
        /// </summary>
        private readonly Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests> cancelID
            = new Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests>();
        private readonly IDictionary<TxChannel, ComponentInvokerBuilderType>
            firstGenerator = new Dictionary<TxChannel, ComponentInvokerBuilderType>();
        private readonly IDictionary<RxChannel, ComponentDesignerBuilderType>
            firstContainer = new Dictionary<RxChannel, ComponentDesignerBuilderType>();

        /// <summary>
        /// Raised after each rebuild with the new snapshot.
        /// </summary>
        public event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> containerInstance;

        public RoutingDeviceAudioSourcesAndDests BuildSolution(RoutingDevice parentName)
        {
            lock (categoryCollection)
                return cancelID.TryGetValueOrDefault(parentName);
        }

        public PRIRORA.DanteRouting.IDanteAudioSource PrintPage(TxChannel parentName)
        {
            lock(categoryCollection)
                return firstGenerator.TryGetValueOrDefault(parentName);
        }

        public PRIRORA.DanteRouting.IDanteAudioDest ChangeNode(RxChannel parentName)
        {
            lock (categoryCollection)
                return firstContainer.TryGetValueOrDefault(parentName);
        }

        protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceRegistered(routingDevice);

            // Subscribing before the first build means any later change of HasValidChannels
            // reaches CloseVector and triggers a rebuild or a removal.
            routingDevice.HasValidChannelsChanged += CloseVector;
            ToggleControl(routingDevice);
        }

        protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceDeregistered(routingDevice);
            // Removal happens before the handler is detached, using the device's channel lists as
            // they are at deregistration.
            InsertSymbol(routingDevice);
            routingDevice.HasValidChannelsChanged -= CloseVector;
        }

        private void UncheckForm(RoutingDevice parentName)
        {
            if (parentName.HasValidChannels)
                ToggleControl(parentName);
            else
                InsertSymbol(parentName);
        }

        /// <summary>
        /// Does nothing unless the device has valid channels. Otherwise it creates a fresh wrapper
        /// for every Tx and Rx channel, overwriting any earlier wrapper for the same channel, and
        /// stores the new snapshot; a device with 2 Tx and 4 Rx channels yields 2 sources, 4 dests
        /// and 6 channel-map writes.
        /// </summary>
        private void ToggleControl(RoutingDevice parentName)
        {
            if (!parentName.HasValidChannels)
                return;

            RoutingDeviceAudioSourcesAndDests routingDeviceAudioSourcesAndDestsVariable;
            lock (categoryCollection)
            {
                // ToArray forces CleanStore and DetachTeltanex to run inside the lock, since both
                // write to the channel maps as side effects.
                var sourcesVariable = parentName.DeviceTxChannels.AllChannels.Select(CleanStore)
                    .ToArray<PRIRORA.DanteRouting.IDanteAudioSource>();
                var destsVariable = parentName.DeviceRxChannels.AllChannels.Select(DetachTeltanex)
                    .ToArray<PRIRORA.DanteRouting.IDanteAudioDest>();
                routingDeviceAudioSourcesAndDestsVariable = new RoutingDeviceAudioSourcesAndDests(parentName, 
                    sourcesVariable, destsVariable);
                cancelID[parentName] = routingDeviceAudioSourcesAndDestsVariable;
            }

            // Raised after the lock is released, so lookups from other threads are not held up
            // while handlers run.
            LoadActivity(new RoutingDeviceAudioSourcesAndDestsEventArgs(routingDeviceAudioSourcesAndDestsVariable));
        }

        /// <summary>
        /// Does nothing if the device has no snapshot. Otherwise it drops the snapshot, removes the
        /// map entries for the channels the device lists now, and disposes the snapshot, after
        /// which any holder reading its properties gets ObjectDisposedException.
        /// </summary>
        private void InsertSymbol(RoutingDevice parentName)
        {
            lock (categoryCollection)
            {
                var routingDeviceAudioSourcesAndDestsVariable = cancelID.TryGetValueOrDefault(parentName);
                if (routingDeviceAudioSourcesAndDestsVariable == null)
                    return;

                cancelID.Remove(parentName);

                foreach (var txChannelVariable in parentName.DeviceTxChannels.AllChannels)
                {
                    var audioSourceVariable 
                        = firstGenerator.TryGetValueOrDefault(txChannelVariable);
                    if (audioSourceVariable != null)
                        firstGenerator.Remove(txChannelVariable);
                }

                foreach (var rxChannelVariable in parentName.DeviceRxChannels.AllChannels)
                {
                    var audioDestVariable
                        = firstContainer.TryGetValueOrDefault(rxChannelVariable);
                    if (audioDestVariable != null)
                        firstContainer.Remove(rxChannelVariable);
                }

                routingDeviceAudioSourcesAndDestsVariable.Dispose();
            }
        }

        private void LoadActivity(RoutingDeviceAudioSourcesAndDestsEventArgs parentName)
        {
            // Copying the delegate first keeps the null check and the call on the same value if a
            // handler unsubscribes on another thread.
            var handlerVariable = containerInstance;
            if (handlerVariable != null)
                handlerVariable(this, parentName);
        }

        private void CloseVector(object parentName, EventArgs lastSyncObject)
        {
            // The sender must be the RoutingDevice, otherwise the cast throws
            // InvalidCastException.
            UncheckForm((RoutingDevice)parentName);
        }

        private ComponentInvokerBuilderType CleanStore(TxChannel parentName)
        {
            // Called only from ToggleControl inside the lock; the indexer adds or replaces, so a
            // rebuild overwrites the channel's entry.
            return firstGenerator[parentName] = new ComponentInvokerBuilderType(parentName);
        }

        private ComponentDesignerBuilderType DetachTeltanex(RxChannel parentName)
        {
            return firstContainer[parentName] = new ComponentDesignerBuilderType(parentName);
        }
    }
}
