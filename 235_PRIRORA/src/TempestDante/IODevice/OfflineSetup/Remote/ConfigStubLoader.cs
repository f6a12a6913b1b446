/*
 * Receives callbacks from the remote offline setup service through IOfflineSetupServiceCallback
 * and re-raises each one as a local .NET event, so subscribers never handle the service callback
 * contract themselves. Each public handler calls a private raiser that passes on the callback's
 * argument, if any. Because ConcurrencyMode.Multiple lets the framework dispatch callbacks
 * concurrently, handlers may run on several threads at once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.OfflineSetup.Remote
{
    /// <summary>
    /// Defines a proxy class for accessing offline device configuration elements in a remote device.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ConfigStubLoader : DriveSettingsRegistryTree<IOfflineSetupService>,
        IOfflineSetupServiceCallback
    {
        
        /// <summary>
        /// operation listener
        /// </summary>
        public void HandleCollectionUpdated()
        {
            // Nothing about the collection is passed on: subscribers get EventArgs.Empty and must
            // query for the new state themselves.
            DetachAction();
        }

        /// <summary>
        /// operation listener
        /// </summary>
        public void HandleNewConfigurationPrepared(OfflineDevice device)
        {
            RegisterSymbol(device);
        }

        /// <summary>
        /// operation listener
        /// </summary>
        public void HandleConfigurationDeleted(ushort configId)
        {
            // The ushort id is widened into IntValueEventArgs and raised through
            // filterInitialized.
            UpdateStream(configId);
        }
        
        /// <summary>
        /// operation listener
        /// </summary>
        public void HandleConfigurationUpdated(OfflineDevice device)
        {
            // Updated devices go to uriToken, kept apart from rootWindow for newly prepared ones,
            // although both events carry the same argument type.
            SelectAction(device);
        }
        
        public event EventHandler keywordsPosition;
        private void DetachAction()
        {
            // Copying the delegate into a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            EventHandler ev = keywordsPosition;
            if (ev != null) ev(this, EventArgs.Empty);
        }

        public event EventHandler<OfflineDeviceValueEventArgs> rootWindow;
        private void RegisterSymbol(OfflineDevice urlList)
        {
            EventHandler<OfflineDeviceValueEventArgs> ev = rootWindow;
            // The argument object is built only when at least one subscriber is attached.
            if (ev != null) ev(this, new OfflineDeviceValueEventArgs(urlList));
        }

        public event EventHandler<IntValueEventArgs> filterInitialized;
        private void UpdateStream(ushort urlList)
        {
            EventHandler<IntValueEventArgs> ev = filterInitialized;
            if (ev != null) ev(this, new IntValueEventArgs(urlList));
        }

        public event EventHandler<OfflineDeviceValueEventArgs> uriToken;
        private void SelectAction(OfflineDevice urlList)
        {
            EventHandler<OfflineDeviceValueEventArgs> ev = uriToken;
            if (ev != null) ev(this, new OfflineDeviceValueEventArgs(urlList));
        }
    }
}
