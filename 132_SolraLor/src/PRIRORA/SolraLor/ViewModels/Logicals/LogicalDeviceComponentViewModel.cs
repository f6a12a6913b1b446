using System;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Logicals {
    /// <summary>
    ///     Wraps the logical component.
    /// </summary>
    public class LogicalDeviceComponentViewModel : ViewModel {
        /// <summary>
        ///     <see cref="EventHandler" />.
        /// </summary>
        public event EventHandler RemoteDeviceHostChanged;

        /// <summary>
        /// Wraps one logical component, tracks the remote domain it is aliased to and the host of
        /// that domain, and rebuilds both whenever the component's aliasing configuration changes.
        /// </summary>
        public LogicalDeviceComponentViewModel(Domain logicalComponent) {
            PriroraAssert.Assert(logicalComponent != null);

            // The component's Index is zero-based, so one is added to get its displayed number:
            // Index 0 shows as 1.
            AddChildren(LogicalComponent = new IoManagementDomainViewModel(logicalComponent, (ushort)(logicalComponent.Index + 1)));

            // Subscribed before the first update so that a configuration change is not missed;
            // Dispose removes this handler.
            logicalComponent.AliasingConfigurationChanged += OnAliasingConfigurationChanged;

            UpdateAliases();
        }

        /// <summary>
        ///     The logical component.
        /// </summary>
        public IoManagementDomainViewModel LogicalComponent { get; private set; }
        /// <summary>
        ///     Gets the remote device host, or <c>null</c>.
        /// </summary>
        public IoManagementDomainViewModel RemoteDeviceHost {
            get {
                return _remoteDeviceHost;
            }
            private set {
                // Reference comparison means assigning an equal but new view model still raises
                // the events.
                if (ReferenceEquals(_remoteDeviceHost, value)) {
                    return;
                }

                _remoteDeviceHost = value;

                RaiseRemoteDeviceHostChanged();

                OnPropertyChanged("RemoteDeviceHost");
            }
        }

        private IoManagementDomainViewModel _remoteDeviceHost;

        private void RaiseRemoteDeviceHostChanged() {
            EventHandler eventHandler = RemoteDeviceHostChanged;

            if (eventHandler != null) {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     <see cref="EventHandler" />.
        /// </summary>
        public event EventHandler AliasedDomainChanged;

        /// <summary>
        ///     Gets the logical component aliased domain, or <c>null</c> if the logical component is not aliased.
        /// </summary>
        public IoManagementDomainViewModel AliasedDomain {
            get {
                return _aliasedDomain;
            }
            private set {
                if (ReferenceEquals(_aliasedDomain, value)) {
                    return;
                }

                _aliasedDomain = value;

                RaiseAliasedDomainChanged();

                OnPropertyChanged("AliasedDomain");
            }
        }

        private IoManagementDomainViewModel _aliasedDomain;

        private void RaiseAliasedDomainChanged() {
            EventHandler eventHandler = AliasedDomainChanged;

            if (eventHandler != null) {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Always clears first, so a component whose driver domain no longer resolves is left with
        /// no alias and no host.
        /// </summary>
        private void UpdateAliases() {
            ClearAliases();

            Domain driverDomain = DomainViewModelEntrypoint.GetMainDomain(Imports.Instance, LogicalComponent.Domain);

            if (driverDomain == null) {
                return;
            }

            Domain aliasedDomain;
            ushort? index;

            // The host is looked up first by the driver's HostID alone; only when that is not a
            // Host whose GroupingID represents a remote device is the nester address of the driver
            // domain used instead.
            Domain remoteDeviceHost = Imports.Instance.GetRemoteDomain(new Address(driverDomain.Address.HostID));

            if (!(remoteDeviceHost is Host) ||
                !((Host)remoteDeviceHost).GroupingID.RepresentsRemoteDevice()) {
                remoteDeviceHost = Imports.Instance.GetRemoteDomain(driverDomain.Address.CreateNester());
            }

            // Same nester address as the fallback host lookup; when no domain is found there,
            // no channel number is produced.
            Address aliasedDomainAddresses = driverDomain.Address.CreateNester();
            aliasedDomain = Imports.Instance.GetRemoteDomain(aliasedDomainAddresses);
            index = aliasedDomain != null ? GetAliasedChannelNumber(aliasedDomain, driverDomain) : null;

            // AliasedDomain is always set here, even when the channel index is null;
            // RemoteDeviceHost only when a host domain was found.
            UpdateUI(
                delegate {
                    AddChildren(AliasedDomain = new IoManagementDomainViewModel(driverDomain, index));

                    if (remoteDeviceHost != null) {
                        AddChildren(RemoteDeviceHost = new IoManagementDomainViewModel(remoteDeviceHost, null));
                    }
                }, false);
        }

        private void ClearAliases() {
            // The alias children are removed from the tree before the properties are nulled, so
            // change handlers never see a child that is still attached.
            UpdateUI(
                () => {
                    IoManagementDomainViewModel aliasedDomain;
                    
                    if ((aliasedDomain = AliasedDomain) != null) {
                        RemoveChild(aliasedDomain);
                        AliasedDomain = null;
                    }

                    IoManagementDomainViewModel remoteDeviceHost;
                    
                    if ((remoteDeviceHost = RemoteDeviceHost) != null) {
                        RemoveChild(remoteDeviceHost);
                        RemoteDeviceHost = null;
                    }
                }, false);
        }

        /// <summary>
        ///     Determines whether the specified physical component domain view model is compatible with this instance.
        /// </summary>
        /// <param name="physicalComponentDomainVm">The physical component domain view model.</param>
        /// <returns>
        ///     <c>true</c> if the specified physical component domain view model is compatible with this instance; otherwise,
        ///     <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     Checks to make sure that the components are compatible, before trying to map them together.
        /// </remarks>
        public bool IsCompatibleWithPhysicalComponentDomain(Domains.DomainViewModel physicalComponentDomainVm) {
            if (LogicalComponent == null) {
                return false;
            }

            //if aliasing is occurring, the signals must match.
            if (AliasedDomain != null && AliasedDomain.Signals != physicalComponentDomainVm.Signals) {
                return false;
            }

            return true;
        }

        private static ushort? GetAliasedChannelNumber(Domain aliasedDomain,
                                                       Domain driverDomain,
                                                       ushort indexOffset = 0) {
            // A channel number is produced only for domains on a remote host and on the "Rensavia"
            // sub-host; anything else gets null.
            if (IsOnRemoteHost(aliasedDomain.Address) && IsOnRensaviaSubHost(aliasedDomain.Address)) {
                //alias device line numbers to physical end point line numbers
                return RensaviaAudioHelpers.GetMonoChannelNumber(aliasedDomain.Index, (ushort)(driverDomain.Index + indexOffset));
            }

            return null;
        }

        private static bool IsOnRemoteHost(Address aliasedDomain) {
            // Asserts the local host id is set, since comparing against the default id would treat
            // every address as remote.
            PriroraAssert.Assert(IoSlotViewModelHost.LocalHostId != HostID.Default, "LocalHostIdProvider.LocalHostId is HostID.Default.");
            return aliasedDomain.HostID != IoSlotViewModelHost.LocalHostId;
        }

        private static bool IsOnRensaviaSubHost(Address aliasedDomain) {
            ushort subHostId;
            
            // If no sub-host named "Rensavia" is registered, nothing counts as RENSAVIA.
            return LogicalsSubHostIdProviders.Instance.IoDeviceSubHostIdProvider.SubHostIdsByName.TryGetValue("Rensavia", out subHostId) &&
                   aliasedDomain.SubHost == subHostId;
        }

        private void OnAliasingConfigurationChanged(object sender, AliasingConfigurationEventArgs e) {
            UpdateAliases();
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    var logicalComponentVm = LogicalComponent;
                    if (logicalComponentVm != null) {
                        var domain = logicalComponentVm.Domain;
                        if (domain != null) {
                            // Unsubscribes from the same domain subscribed to in the constructor
                            // so the domain does not keep this view model alive.
                            domain.AliasingConfigurationChanged -= OnAliasingConfigurationChanged;
                        }
                    }

                    var aliasedDomainVm = AliasedDomain;
                    if (aliasedDomainVm != null) {
                        aliasedDomainVm.Dispose();
                        AliasedDomain = null;
                    }

                    var remoteDeviceHostVm = RemoteDeviceHost;
                    if (remoteDeviceHostVm != null) {
                        remoteDeviceHostVm.Dispose();
                        RemoteDeviceHost = null;
                    }

                    // Nulling the events drops outside subscribers after the final null
                    // assignments above have already notified them.
                    AliasedDomainChanged = null;
                    RemoteDeviceHostChanged = null;
                }
            }
            finally {
                // Runs in finally so base cleanup happens even if disposing the children throws.
                base.Dispose(disposing);
            }
        }
    }
}
