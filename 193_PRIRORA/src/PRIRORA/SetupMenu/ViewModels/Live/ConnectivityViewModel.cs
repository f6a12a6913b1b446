/*
 * Live connectivity view model for the setup menu: it creates a fixed set of child view models,
 * registers them as children, and binds named controls into an assigner scope. Adapter
 * configuration events and connection status events both go to one handler. A settings-list event
 * rebuilds the NetworkAdapters map, keyed by unique adapter identifier and pairing each
 * configuration with its LED status model, then reapplies the current selection of the LAN and
 * both Dante editors. A status-list event only updates LEDs of adapters already in that map. Host
 * IP changes are forwarded to RemoteConnections, and if host registration fails at construction
 * the code waits for the host provider's initialised event and tries again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Connectivity;

[assembly: CLSCompliant(false)]

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using NetworkUtils.Platform;

    public class ConnectivityViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Static, so every instance writes to the same source; created with
        /// SourceLevels.Information.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(ConnectivityViewModel),
                                                                                           SourceLevels.Information);

        private readonly SnmpSettingsViewModel snmpSettings;

        private readonly DanteDomainsViewModel danteDomainsViewModel;

        private readonly NetworkAdaptersSettingAssignerControlViewModel adapterSettings;

        private RemoteLoginDialogHandler remotePermissionsViewModel;

        /// <summary>
        /// Maps a unique adapter identifier to its configuration item and its status LED model. It
        /// stays null until the first settings-list event, and is then replaced as a whole rather
        /// than edited in place.
        /// </summary>
        private IDictionary<string, Tuple<IpAddressSettingsListItemViewModel, ConnectivityLedControlExtendedViewModel>>
            networkAdapters;

        /// <summary>
        /// Set only through IsAudioServerPortValid, which raises a change notification only when
        /// the value differs.
        /// </summary>
        private bool isAudioServerPortValid;

        /// <summary>
        /// Set only through IsTargetIpAssignerControlValid, which raises a change notification only
        /// when the value differs.
        /// </summary>
        private bool isTargetIpAssignerControlValid;

        public ConnectivityViewModel()
        {
            // All children are created and assigned here first, because the event subscriptions
            // and the remote login handler below read these properties.
            this.AddChildren(this.RemoteConnections = new RemoteConnectionsViewModel(),
                             this.adapterSettings = new NetworkAdaptersSettingAssignerControlViewModel(),
                             this.AdaptersConnectionStatus =
                                 new NetworkAdaptersConnectionStatusAssignerControlViewModel(true),
                             this.LanAdapterSelectionAndEditViewModel =
                                 new NetworkAdapterLiveSelectionAndEditViewModel(NetAdapterId.Lan
                                     .ToString(), true),
                             this.DantePrimaryAdapterSelectionAndEditViewModel =
                                 new NetworkAdapterLiveSelectionAndEditViewModel(NetAdapterId
                                     .DantePrimary.ToString(), true),
                             this.DanteSecondaryAdapterSelectionAndEditViewModel =
                                 new NetworkAdapterLiveSelectionAndEditViewModel(NetAdapterId
                                     .DanteSecondary.ToString(), true),
                             this.snmpSettings = new SnmpSettingsViewModel(),
                             this.TabletConnections = new TabletConnectionsMenuViewModel(),
                             this.HideButton = new LedSwitchAssignerControlViewModel(),
                             this.ConsolePassword = new ValueDisplayStringViewModel(),
                             this.MainButton = new LedSwitchAssignerControlViewModel(),
                             this.RemoteButton = new LedSwitchAssignerControlViewModel(),
                             this.danteDomainsViewModel = new DanteDomainsViewModel(),
                             this.EnableAutoAuthoriseButtonControl = new LedSwitchAssignerControlViewModel(),
                             this.TargetIpAssignerControl = new StringAssignerControlViewModel(),
                             this.AudioServerPortAssignerControl = new ValueDisplayStringViewModel());

            // Both the configuration list and the status list report to the same handler, which
            // tells them apart by the runtime type of the event args.
            this.AdapterSettings.AdapterListChanged += this.AdapterSettings_AdapterListChanged;
            this.AdaptersConnectionStatus.ConnectionStatusListChanged +=
                this.AdapterSettings_AdapterListChanged;

            ((NetworkAdapterSelectionViewModel)this.LanAdapterSelectionAndEditViewModel).SelectedAdapterChanged +=
                this.LanAdapterSelectionAndEdit_AdapterSelected;
            ((NetworkAdapterSelectionViewModel)this.DantePrimaryAdapterSelectionAndEditViewModel)
                .SelectedAdapterChanged +=
                this.DantePrimaryAdapterSelectionAndEdit_AdapterSelected;
            ((NetworkAdapterSelectionViewModel)this.DanteSecondaryAdapterSelectionAndEditViewModel)
                .SelectedAdapterChanged +=
                this.DanteSecondaryAdapterSelectionAndEdit_AdapterSelected;

            // Built over the RemoteConnections child, so it must come after AddChildren.
            this.remotePermissionsViewModel = new RemoteLoginDialogHandler(this.RemoteConnections);

            string localIp;
            // Registers HostIpAddressChanged for later changes and returns the current address
            // through localIp in the same call.
            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(this.HostIpAddressChanged,
                                                                                    out localIp))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                                       "HostNetwork registration failed. Add event handler to HostProviderInitialised");

                // If registration failed, the class subscribes here so it can register again once
                // the host provider is ready.
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised +=
                    this.HostProviderHasBeenIntialised;
            }

            // Runs on both paths, so RemoteConnections receives whatever address the registration
            // call returned, even when it reported failure.
            this.RemoteConnections.LocalIpAddressChanged(localIp);
        }

        public RemoteConnectionsViewModel RemoteConnections { get; private set; }

        public TabletConnectionsMenuViewModel TabletConnections { get; private set; }

        public SnmpSettingsViewModel SnmpSettings => this.snmpSettings;

        public LedSwitchAssignerControlViewModel HideButton { get; private set; }

        public ValueDisplayStringViewModel ConsolePassword { get; private set; }

        public LedSwitchAssignerControlViewModel MainButton { get; private set; }

        public LedSwitchAssignerControlViewModel RemoteButton { get; private set; }

        public DanteDomainsViewModel DanteDomainsViewModel => this.danteDomainsViewModel;

        public NetworkAdaptersSettingAssignerControlViewModel AdapterSettings => this.adapterSettings;

        public NetworkAdaptersConnectionStatusAssignerControlViewModel AdaptersConnectionStatus { get; }

        public IDictionary<string, Tuple<IpAddressSettingsListItemViewModel, ConnectivityLedControlExtendedViewModel>>
            NetworkAdapters
        {
            get => this.networkAdapters;
            // Raises notifications without an equality check. NetworkAdaptersNames is derived from
            // this map, so it is notified too.
            set
            {
                this.networkAdapters = value;
                this.OnPropertyChanged(nameof(this.NetworkAdapters));
                this.OnPropertyChanged(nameof(this.NetworkAdaptersNames));
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read, mapping unique adapter identifier to control
        /// panel name. It returns an empty dictionary when the map is null or empty. When the map
        /// comes from the list handler, its keys are those same identifiers, so ToDictionary sees
        /// no duplicate keys.
        /// </summary>
        public Dictionary<string, string> NetworkAdaptersNames
        {
            get
            {
                if (this.NetworkAdapters == null || !this.NetworkAdapters.Any())
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                                           "Get NetworkAdaptersNames: null or empty");
                    return new Dictionary<string, string>();
                }

                return this.NetworkAdapters.Values.ToDictionary(x => x.Item1.UniqueAdapterIdentifier,
                                                                x => x.Item1.AdapterControlPanelName);
            }
        }

        public NetworkAdapterLiveSelectionAndEditViewModel LanAdapterSelectionAndEditViewModel { get; }

        public NetworkAdapterLiveSelectionAndEditViewModel DantePrimaryAdapterSelectionAndEditViewModel { get; }

        public NetworkAdapterLiveSelectionAndEditViewModel DanteSecondaryAdapterSelectionAndEditViewModel { get; }

        public LedSwitchAssignerControlViewModel EnableAutoAuthoriseButtonControl { get; private set; }

        public StringAssignerControlViewModel TargetIpAssignerControl { get; private set; }

        public ValueDisplayStringViewModel AudioServerPortAssignerControl { get; private set; }

        public bool IsAudioServerPortValid
        {
            get => this.isAudioServerPortValid;
            set
            {
                // Skipping equal values avoids redundant PropertyChanged events for bindings.
                if (value == this.isAudioServerPortValid)
                {
                    return;
                }

                this.isAudioServerPortValid = value;
                this.OnPropertyChanged(nameof(this.IsAudioServerPortValid));
            }
        }

        public bool IsTargetIpAssignerControlValid
        {
            get => this.isTargetIpAssignerControlValid;
            set
            {
                if (value == this.isTargetIpAssignerControlValid)
                {
                    return;
                }

                this.isTargetIpAssignerControlValid = value;
                this.OnPropertyChanged(nameof(this.IsTargetIpAssignerControlValid));
            }
        }

        /// <summary>
        /// Perform a quick validity test of a basic ip4 address
        /// </summary>
        /// <param name="ipStr">string to validate</param>
        /// <returns>true if the form looks reasonable</returns>
        public bool CheckIpAddrFormat(string ipStr)
        {
            return IpAddressUtils.ValidIpv4String(ipStr);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children are loaded before this class's own controls are built in the same
            // scope.
            this.LoadAllScopedChildren(assignerScope);

            // Each string is the name under which the control is built in the assigner scope.
            assignerScope.BuildAssignerControl(this.HideButton, "HideButton");
            assignerScope.BuildAssignerControl(this.ConsolePassword, "ConsolePassword");
            assignerScope.BuildAssignerControl(this.MainButton, "MainButton");
            assignerScope.BuildAssignerControl(this.RemoteButton, "RemoteButton");
            assignerScope.BuildAssignerControl(this.EnableAutoAuthoriseButtonControl, "EnableAutoAuthorise");
            assignerScope.BuildAssignerControl(this.TargetIpAssignerControl, "TargetIPAddress");
            assignerScope.BuildAssignerControl(this.AudioServerPortAssignerControl, "AudioServerPort");

            // Keyed by control, with the scope name as the value. Both adapter controls are passed
            // to BuildAssignerControls together.
            var adapterControls = new Dictionary<IBuildsAssignerControl, string>()
            {
                { this.adapterSettings, "FullAdapterConfigurationList" },
                { this.AdaptersConnectionStatus, "FullAdapterConnectionList" }
            };

            assignerScope.BuildAssignerControls(adapterControls);
        }

        private void HostIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            // Passes the new host address straight to RemoteConnections.
            this.RemoteConnections.LocalIpAddressChanged(e.NewIpAddress);
        }

        private void AdapterSettings_AdapterListChanged(object sender, ValueEventArgs e)
        {
            // Configuration list branch. The map is rebuilt from the current AdapterList and the
            // current ConnectionStatusList.
            if (e is IpSettingsListValueEventArgs)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose,
                                       "AdapterSettings_AdapterListChanged invoked with IpSettingsListValueEventArgs");
                // A new dictionary is filled and then assigned through the property, so the
                // setter's notifications fire for both NetworkAdapters and NetworkAdaptersNames.
                var adapters = new Dictionary<string, Tuple<IpAddressSettingsListItemViewModel,
                    ConnectivityLedControlExtendedViewModel>>();

                foreach (var adapterConfiguration in this.AdapterSettings.AdapterList)
                {
                    var nameToken = adapterConfiguration.UniqueAdapterIdentifier;
                    // SingleOrDefault throws if the status list holds more than one entry for this
                    // identifier, so such a duplicate aborts the whole rebuild. The fallback LED
                    // model is used when the status list is null or holds no entry for this
                    // identifier.
                    var adapterStatus = this.AdaptersConnectionStatus.ConnectionStatusList?.SingleOrDefault(x =>
                                            x.AssignerUniqueIdentifier == nameToken)
                                        ?? new ConnectivityLedControlExtendedViewModel(nameToken);

                    var networkSettingTuple = new Tuple<IpAddressSettingsListItemViewModel,
                        ConnectivityLedControlExtendedViewModel>(adapterConfiguration, adapterStatus);

                    // Add throws if AdapterList has two entries with the same
                    // UniqueAdapterIdentifier.
                    adapters.Add(nameToken, networkSettingTuple);
                }

                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                       "AdapterSettings_AdapterListChanged networkAdapters count is {0}", adapters.Count);

                // Assigned before the selection updates because UpdateAdapterSelection looks names
                // up in networkAdapters.
                this.NetworkAdapters = adapters;
                // Reapplies each editor's current input text to the rebuilt objects. An editor
                // whose selected name is no longer in the map keeps its previous initialisation,
                // because UpdateAdapterSelection returns early.
                this.UpdateAdapterSelection(NetAdapterId.Lan,
                                            ((NetworkAdapterSelectionViewModel)this.LanAdapterSelectionAndEditViewModel)
                                                .SelectedAdapterName.InputText);
                this.UpdateAdapterSelection(NetAdapterId.DantePrimary, ((NetworkAdapterSelectionViewModel)this
                                                .DantePrimaryAdapterSelectionAndEditViewModel).SelectedAdapterName
                                                .InputText);
                this.UpdateAdapterSelection(NetAdapterId.DanteSecondary, ((NetworkAdapterSelectionViewModel)this
                                                .DanteSecondaryAdapterSelectionAndEditViewModel).SelectedAdapterName
                                                .InputText);
            }
            else if (e is AdaptersConnectionStatusListValueEventArgs connectionStatusList)
            {
                // Status received before any configuration list is not stored. Those LEDs are
                // picked up from ConnectionStatusList at the next rebuild.
                if (this.networkAdapters == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                                           "AdapterSettings_AdapterListChanged: no networkAdapters available");

                    return;
                }

                // Each status entry is applied one at a time. An entry with an unknown identifier
                // only logs a warning.
                connectionStatusList.AdaptersConnectionStatus.ForEach(this.UpdateIpAdapterStatus);
            }
        }

        private void LanAdapterSelectionAndEdit_AdapterSelected(object sender, string e)
        {
            // Called with the newly selected adapter name from the LAN editor.
            this.UpdateAdapterSelection(NetAdapterId.Lan, e);
        }

        private void DantePrimaryAdapterSelectionAndEdit_AdapterSelected(object sender, string e)
        {
            // Called with the newly selected adapter name from the Dante primary editor.
            this.UpdateAdapterSelection(NetAdapterId.DantePrimary, e);
        }

        private void DanteSecondaryAdapterSelectionAndEdit_AdapterSelected(object sender, string e)
        {
            // Called with the newly selected adapter name from the Dante secondary editor.
            this.UpdateAdapterSelection(NetAdapterId.DanteSecondary, e);
        }

        /// <summary>
        /// Finds the selected name in the map and initialises the matching editor with that
        /// adapter's configuration and LED model. It does nothing when the name is null or empty,
        /// when no map exists yet, or when the name is not a key.
        /// </summary>
        private void UpdateAdapterSelection(NetAdapterId adapterToUpdate, string selectedAdapter)
        {
            if (string.IsNullOrEmpty(selectedAdapter) || this.networkAdapters == null)
            {
                return;
            }

            if (!this.networkAdapters.TryGetValue(selectedAdapter, out Tuple<IpAddressSettingsListItemViewModel,
                    ConnectivityLedControlExtendedViewModel>
                    adapter))
                return;
            switch (adapterToUpdate)
            {
                case NetAdapterId.Lan:
                    this.LanAdapterSelectionAndEditViewModel.InitNetworkAdapterSelection(adapter.Item1, adapter.Item2);
                    break;
                case NetAdapterId.DantePrimary:
                    this.DantePrimaryAdapterSelectionAndEditViewModel.InitNetworkAdapterSelection(adapter.Item1,
                                                                                                  adapter.Item2);
                    break;
                case NetAdapterId.DanteSecondary:
                    this.DanteSecondaryAdapterSelectionAndEditViewModel.InitNetworkAdapterSelection(adapter.Item1,
                                                                                                    adapter.Item2);
                    break;
                default:
                    // Only Lan, DantePrimary and DanteSecondary have editors. Any other enum value
                    // throws.
                    throw new ArgumentOutOfRangeException(nameof(adapterToUpdate), adapterToUpdate, null);
            }
        }

        private void HostProviderHasBeenIntialised(object sender, IpAddressChangeEventArgs e)
        {
            // just to make sure!
            string hostIp;
            // Registration is tried again now that the provider is initialised. On success, the
            // address from this event's args is forwarded rather than the hostIp out value.
            if (
                Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(this.HostIpAddressChanged,
                                                                                   out hostIp))
            {
                this.HostIpAddressChanged(sender, e);
            }
            else
            {
                // On failure the subscription to HostProviderInitialised stays in place, so a
                // later initialised event retries.
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                                       "HostProviderHasBeenInitialised: registration failed.");
            }
        }

        private void UpdateIpAdapterStatus(AdapterConnectionStatusLedValueEventArgs adapterStatus)
        {
            // Reads the NetworkAdapters property without a null check. Its only caller, the status
            // branch, returns first when the map is null.
            if (this.NetworkAdapters.TryGetValue(adapterStatus.AdapterUniqueIdentifier,
                                                 out Tuple<IpAddressSettingsListItemViewModel,
                                                     ConnectivityLedControlExtendedViewModel>
                                                     adapterConfiguration))
            {
                // We have a network adapter connection status for a know network adapter

                adapterConfiguration.Item2.UpdateLedSettings(adapterStatus.LedValue.MainColour,
                                                             adapterStatus.LedValue.LedStatus);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "AdapterSettings_AdapterListChanged: no adapter configuration available for {0}",
                                       adapterStatus.AdapterUniqueIdentifier);
            }
        }
    }
}
