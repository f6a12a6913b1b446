/*
 * Holds the pieces behind offline device setup: a bootstrap component, a base conflict handler
 * whose reports do nothing, the per-device OfflineDeviceConfiguration, and an abstract base for
 * the collection of configurations. OfflineDeviceConfiguration ties a ushort id to a DeviceLink
 * and a linked driver. SetLinkedDevice moves the HasBeenBrowsedChanged subscription from the
 * previous driver to the new one, updates the sticky WasEverNetworked flag, rebuilds the link for
 * the new driver, and raises IsNetworkedChanged when the browsed state of the old and new drivers
 * differ. Dispose clears the event's subscribers and unlinks the driver.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    #region Singleton Component Interface(s)

    /// <summary>
    /// Construction only traces itself; everything else this component does comes from
    /// InitComponentImporter&lt;IOfflineSetupInitComponent&gt; and IServerBootstrapComponent.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupBootstrapComponent : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        #region Constructor

        [ImportingConstructor]
        private OfflineSetupBootstrapComponent()
        {
            TraceConstruction();
        }

        #endregion // Constructor

        #region IServerBootstrapComponent Implementation

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        #endregion // IServerBootstrapComponent Implementation
    }

    #endregion // Singleton Component Interface(s)

    #region IHandlesAssignmentConflicts Implementation(s)

    /// <summary>
    /// Both interface methods are explicit implementations with empty bodies, so a failure reported
    /// through the interface to this type has no effect.
    /// </summary>
    internal abstract class AssignmentConflictsHandlerBase : IHandlesAssignmentConflicts
    {
        protected AssignmentConflictsHandlerBase()
        {

        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier route, Result result, DanteDeviceDriver newDevice)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver newDevice)
        {
        }
    }

    #endregion // IHandlesAssignmentConflicts Implementation(s)

    #region ISpecifiesOfflineDevice Implementation

    internal sealed class OfflineDeviceConfiguration : IDisposable, ISpecifiesOfflineDevice
    {
        #region State

        private readonly ushort id;
        private readonly DeviceLink deviceLink;
        /// <summary>
        /// The current driver; SetLinkedDevice is the only place it is changed, and the constructor
        /// and LinkDevice both go through it.
        /// </summary>
        private DanteDeviceDriver danteDevice;
        /// <summary>
        /// Sticky flag behind WasEverNetworked: it becomes true once the linked device has been
        /// browsed, and only an explicit networked value or Dispose sets it back to false.
        /// </summary>
        private bool networked;
      
        #endregion // State

        #region Constructor
        /// <summary>
        /// A null wasNetworked lets the flag be derived from the device's HasBeenBrowsed; an
        /// explicit value is taken as given.
        /// </summary>
        public OfflineDeviceConfiguration(ushort id, DanteDeviceDriver danteDevice, bool? wasNetworked = null)
        {
            this.id = id;
            deviceLink = new DeviceLink(danteDevice);
            // The device must be accepted by the link before anything else is set up; otherwise
            // the constructor throws.
            if (!deviceLink.SaveReference(danteDevice))
            {
                throw new ArgumentException("Device can not be linked", "device");
            }

            SetLinkedDevice(danteDevice, wasNetworked);
        }
        #endregion // Constructor

        #region ISpecifiesOfflineDevice Implementation

        public ushort Uid { get { return id; } }
        public IDeviceLink DeviceLink { get { return deviceLink; } }

        /// <summary>
        /// A new settings object is built on each read from the linked device's settings and the
        /// sticky flag.
        /// </summary>
        public OfflineDeviceSettings Settings { get { return new OfflineDeviceSettings(OriginalDeviceSettings, WasEverNetworked); } }


        private DeviceSettings OriginalDeviceSettings { get { return LinkedDevice.Settings; } }

        public DanteDeviceDriver LinkedDevice { get { return danteDevice; } }
        /// <summary>
        /// IsNetworked is the current browsed state and is false with no linked device, whereas
        /// WasEverNetworked remembers any past browse.
        /// </summary>
        public bool IsNetworked { get { var ddd = LinkedDevice; return (ddd != null) && ddd.HasBeenBrowsed; } }

        public bool WasEverNetworked { get { return networked; } }

        /// <summary>
        /// Passing the already-linked device returns at once, so an explicit networked value passed
        /// with it is ignored.
        /// </summary>
        private void SetLinkedDevice(DanteDeviceDriver danteDevice, bool? networked)
        {
            if (this.danteDevice == danteDevice) { return; }

            var prevNetworked = false;
            var curNetworked = false;
            
            var prevDanteDevice = this.danteDevice;
            if (prevDanteDevice != null)
            {
                prevDanteDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
                // The previous device's browsed state is recorded so it can be compared with the
                // new device's below.
                prevNetworked = prevDanteDevice.HasBeenBrowsed;
            }

            this.danteDevice = danteDevice;
            if (networked != null)
            {
                this.networked = networked.Value;
            }

            if (this.danteDevice != null)
            {
                if (networked == null)
                {
                    // OR-ing keeps the flag set: if it was true and the new device has not been
                    // browsed, it stays true.
                    this.networked = this.networked || this.danteDevice.HasBeenBrowsed;
                }

                curNetworked = this.danteDevice.HasBeenBrowsed;
                this.danteDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
                deviceLink.BatchBuildServer(this.danteDevice);
            }

            // The event compares the browsed state of the two devices, not the sticky flag; for
            // example, moving from a browsed device to an unbrowsed one raises it, while moving
            // between two unbrowsed devices does not.
            if (prevNetworked != curNetworked)
            {
                OnIsNetworkedChanged();
            }
        }

        /// <summary>
        /// Returns false when the given device already equals the linked one or the link refuses to
        /// save it; true only after the device has been linked.
        /// </summary>
        public bool LinkDevice(DanteDeviceDriver danteDevice, bool? networked = null)
        {
            if (LinkedDevice.Equals(danteDevice) || !deviceLink.SaveReference(danteDevice))
            {
                return false;
            }

            SetLinkedDevice(danteDevice, networked);

            return true;
        }

        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        #endregion // ISpecifiesOfflineDevice Implementation

        #region Private Methods

        /// <summary>
        /// Invokes the <see cref="IsNetworkedChanged"/> event.
        /// </summary>
        private void OnIsNetworkedChanged()
        {
            // Copying the delegate to a local means the null check and the call use the same set
            // of subscribers.
            var handler = IsNetworkedChanged;
            if (handler != null)
            {
                // The arguments carry this configuration's Uid and the device linked at the moment
                // of the call.
                handler(this, new ConfigurationEventArgs(Uid, LinkedDevice));
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscribers are cleared before unlinking, so a change raised by
                // SetLinkedDevice(null, false) reaches no one; the sticky flag is also reset to
                // false.
                IsNetworkedChanged = null;
                SetLinkedDevice(null, false);
            }
        }

        #endregion // Private Methods

        #region IDanteDeviceOfflineDeviceConfiguration Event Handlers
        #region Private Event Handlers

        private void OnHasBeenBrowsedChanged(object sender, EventArgs eventArgs)
        {
            var ddd = sender as DanteDeviceDriver;
            if (ddd != null)
            {
                // The flag is only ever OR-ed here, so a device going back to unbrowsed does not
                // clear it.
                networked |= ddd.HasBeenBrowsed;
            }

            // Raised on every browsed-state change of the linked device, including changes to
            // false.
            OnIsNetworkedChanged();
        }

        #endregion // Private Event Handlers
        #endregion // IDanteDeviceOfflineDeviceConfiguration Event Handlers

        #region Public Methods

        public override string ToString()
        {
            // With Uid 3 the text ends in "[3]" followed by the linked device's own ToString text
            // in brackets.
            return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", Uid, LinkedDevice);
        }

        #endregion // Public Methods



        public void Dispose()
        {
            // Passes true so the subscribers are cleared and the device unlinked.
            Dispose(true);
        }
    }
    #endregion // ISpecifiesOfflineDevice Implementation

    #region IConfiguresOfflineDevices Implementation

    /// <summary>
    /// Derived classes supply the lookups, deletions and all five events; the explicit
    /// AddDanteDevice and RemoveDanteDevice implementations here return null and false.
    /// </summary>
    internal abstract class OfflineDeviceConfigurationsBase : IConfiguresOfflineDevices
    {
        protected OfflineDeviceConfigurationsBase()
        {

        }

        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);
        public abstract bool DeassignConfiguration(ushort configUid);
        public abstract bool DeleteConfiguration(ushort configUid);
        public abstract void DeleteAllConfigurations();

        /// <summary>
        /// Gets an array containing all offline device configurations (which are of type <see cref="ISpecifiesOfflineDevice"/>)
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get { throw new NotSupportedException(); }
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver danteDevice, bool? networked)
        {
            return null;
        }

        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver danteDevice)
        {
            return false;
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
        {
            throw new NotSupportedException();
        }

        #region Configuration Change Events

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
        public abstract event EventHandler ConfigurationCollectionChanged;

        #endregion // Configuration Change Events
    }

    #endregion IConfiguresOfflineDevices Implementation
}
