/*
 * Drives the Dante IO setup screen. The constructor registers every device classification handler,
 * builds child view models for remote devices, the Dante environment, offline devices, focus and
 * dual-domain routing reporting, and subscribes to their events. Each remote and offline device is
 * linked to the first discovered Dante device that matches it, and the links are recomputed
 * whenever the registry, either device list or an offline device's domain changes. It also keeps a
 * set of offline-device uids under edit and a pending source-and-target assignment pair, and it
 * purges cached device data when the active connection drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SetupMenu.ViewModels.Live;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.GenericDanteDevice.ViewModels;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.LiveDanteExpansion.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls.PriroraDragDrop;

using PRIRORA.BlacklightIIBridge.ViewModels;
using PRIRORA.ZenleLin.ViewModels;
using PRIRORA.MadiBridge.ViewModels;
using PRIRORA.XLightBridge.ViewModels;

using G = PRIRORA.DanteStageBoxGUI.ViewModels;
using I16Eve = PRIRORA.SB_16_12.ViewModels;
using I32Eve = PRIRORA.SB_32_24.ViewModels;
using D64Eve = PRIRORA.D64.ViewModels;
using GPIO32Eve = PRIRORA.GPIO32.ViewModels;
using A16_D16Eve = PRIRORA.A16_D16.ViewModels;
using A32Eve = PRIRORA.A32.ViewModels;
using S = PRIRORA.VelneVio.ViewModels;
using SW = PRIRORA.RenveliaWirelessStagebox.ViewModels;
using P = PRIRORA.PatchR.ViewModels;
using Red = PRIRORA.BrineLinStageBox.ViewModels;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class DanteIoSetupViewModel : ContainerViewModel
    {
        private DragDropGroup m_devicesDragDropGroup;

        /// <summary>
        /// The editable uid set behind EditingOfflineDevices. It changes only through
        /// AddEditingOfflineDevice, RemoveEditingOfflineDevice, DeleteEditDevices and the removal
        /// handling in OnOfflineDevicesCollectionChanged; views get only the read-only wrapper.
        /// </summary>
        private readonly ObservableCollection<ushort> m_editingOfflineDevices;
        private ReadOnlyObservableCollection<ushort> m_readOnlyEditingOfflineDevices;
        private DanteFocusViewModel m_focus;

        private RemoteDeviceClassificationMonitor m_classificationMonitor;
        private RemoteDevicesViewModel m_solraLorRemoteDevices;
        private readonly DanteEnvironmentViewModel m_danteEnvironment;

        private OfflineDevicesViewModel m_offlineDevices;
        private DualDomainRoutingReportingViewModel m_dualDomainRoutingReporting;

        public DanteIoSetupViewModel()
        {
            m_editingOfflineDevices = new ObservableCollection<ushort>();
            // Subscribed before any uid is added, so every change raises the notifications for
            // EditingOfflineDevices and AnyBrowsedEditingOfflineDevices.
            m_editingOfflineDevices.CollectionChanged += OnEditingOfflineDevicesChanged;

            EditingOfflineDevices = new ReadOnlyObservableCollection<ushort>(m_editingOfflineDevices);

            DevicesDragDropGroup = new DragDropGroup {Name = "Devices", Mode = DragDropGroupMode.DropOnly};

            // The handlers are registered and the classification monitor is created before any
            // child view model exists.
            RegisterClassificationHandlers();

            // C# evaluates these arguments left to right, so OfflineDevices is already assigned
            // when the DanteFocusViewModel constructor receives it.
            AddChildren(SolraLorRemoteDevices = new RemoteDevicesViewModel(buildLocalDevices: false), m_danteEnvironment = new DanteEnvironmentViewModel(), OfflineDevices = new OfflineDevicesViewModel(),
                        Focus = new DanteFocusViewModel(OfflineDevices), DualDomainRoutingReporting = new DualDomainRoutingReportingViewModel());

            DanteEnvironment.DanteDevicesRegistry.ValidDevicesCollectionChanged += OnValidDevicesCollectionChanged;
            SolraLorRemoteDevices.DevicesCollectionChanged += OnRemoteDevicesCollectionChanged;
            OfflineDevices.DevicesCollectionChanged += OnOfflineDevicesCollectionChanged;
            OfflineDevices.DeviceDomainUpdated += OnOfflineDeviceDomainUpdated;

            Singleton<Connectivity>.Instance.ActiveConnectionChanged += OnActiveConnectionChanged;


            // The initial link pass runs after all handlers are attached, so it covers the devices
            // already present when this view model is created.
            LinkRemoteDevices();
            LinkOfflineDevices();
        }

        public DragDropGroup DevicesDragDropGroup
        {
            get
            {
                return m_devicesDragDropGroup;
            }

            private set
            {
                m_devicesDragDropGroup = value;
            }
        }

        public ReadOnlyObservableCollection<ushort> EditingOfflineDevices
        {
            get
            {
                return m_readOnlyEditingOfflineDevices;
            }

            private set
            {
                m_readOnlyEditingOfflineDevices = value;
            }
        }

        /// <summary>
        /// Recomputed on every read, and false when no uid is under edit. Because nothing stores
        /// it, its change notification is raised by hand wherever the editing set or the offline
        /// list changes.
        /// </summary>
        public bool AnyBrowsedEditingOfflineDevices => EditingOfflineDevices.Any(IsDeviceBrowsed);

        public DanteFocusViewModel Focus
        {
            get
            {
                return m_focus;
            }

            private set
            {
                m_focus = value;
            }
        }

        private void OnActiveConnectionChanged(object sender, ConnectivitySetter.ActiveConnectionStateEventArgs e)
        {
            // Only a lost connection triggers a purge; regaining one does nothing here. The
            // null-conditional calls skip a purge when that object does not exist.
            if (!e.ActiveConnection)
            {
                DanteDevicesRegistryViewModel.Instance?.PurgeRegistry();
                m_classificationMonitor?.PurgeCache();
            }
        }

        private void RegisterClassificationHandlers()
        {
            // Registers with the shared ClassificationHandlerContainer instance, so each
            // construction of this view model registers the full handler set again.
            ClassificationHandlerContainer.Instance.RegisterClassificationsHandlers(
                                                                                    new GenericDanteDeviceClassificationHandler(), new LiveDanteExpansionClassificationHandler(), new BLIIBridgeClassificationHandler(), new XLightBridgeClassificationHandler(),
                                                                                    new MadiBridgeClassificationHandler(), new ZenleLinClassificationHandler(), new ZenleLinSrcClassificationHandler(), new G.SixteenInStageBoxClassificationHandler(),
                                                                                    new G.CompensatedSixteenInStageBoxViewModel.ClassificationHandler(), new G.EightInOutStageBoxClassificationHandler(),
                                                                                    new G.CompensatedEightInOutStageBoxViewModel.ClassificationHandler(),
                                                                                    new I16Eve.SB_16_12_A_ClassificationHandler(), new I16Eve.SB_16_12_B_ClassificationHandler(), new I32Eve.SB_32_24_A_ClassificationHandler(), new I32Eve.SB_32_24_B_ClassificationHandler(), new A16_D16Eve.A16_D16_ClassificationHandler(), new A32Eve.A32_ClassificationHandler(), new D64Eve.D64_ClassificationHandler(), new GPIO32Eve.GPIO32_ClassificationHandler(), new S.ANI22_ClassificationHandler(), new S.ANI4IN_ClassificationHandler(),
                                                                                    new SW.AD4D_ClassificationHandler(), new SW.AD4Q_ClassificationHandler(), new SW.ULXD4D_ClassificationHandler(),
                                                                                    new SW.ULXD4Q_ClassificationHandler(),
                                                                                    new P.PatchR_ClassificationHandler(),
                                                                                    new Red.MP8R_ClassificationHandler());

            m_classificationMonitor = new RemoteDeviceClassificationMonitor();
        }

        private void OnOfflineDeviceDomainUpdated(object sender, EventArgs e)
        {
            // Only this device is relinked, because its domain name is what DanteDeviceMatching
            // compares against the Dante device name. Senders of any other type are ignored.
            if (sender is OfflineDeviceViewModel offlineDeviceViewModel) LinkActualDeviceViewModel(offlineDeviceViewModel);
        }

        private void OnEditingOfflineDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // AnyBrowsedEditingOfflineDevices depends on the set, so it is raised alongside.
            OnPropertyChanged("EditingOfflineDevices");
            OnPropertyChanged("AnyBrowsedEditingOfflineDevices");
        }

        public RemoteDevicesViewModel SolraLorRemoteDevices
        {
            get
            {
                return m_solraLorRemoteDevices;
            }

            private set
            {
                m_solraLorRemoteDevices = value;
            }
        }

        public DanteEnvironmentViewModel DanteEnvironment => m_danteEnvironment;

        public OfflineDevicesViewModel OfflineDevices
        {
            get
            {
                return m_offlineDevices;
            }

            private set
            {
                m_offlineDevices = value;
            }
        }

        public DualDomainRoutingReportingViewModel DualDomainRoutingReporting
        {
            get
            {
                return m_dualDomainRoutingReporting;
            }

            private set
            {
                m_dualDomainRoutingReporting = value;
            }
        }

        public RemoteDeviceViewModel m_assignmentSourceDevice = null;
        public OfflineDeviceViewModel m_assignmentTargetConfig = null;

        /// <summary>
        /// Both assignment setters also raise IsPerformingAssignment, because that value derives
        /// from the pair.
        /// </summary>
        public RemoteDeviceViewModel AssignmentSourceDevice
        {
            get
            {
                return m_assignmentSourceDevice;
            }

            private set
            {
                m_assignmentSourceDevice = value;
                OnPropertyChanged("AssignmentSourceDevice");
                OnPropertyChanged("IsPerformingAssignment");
            }
        }

        public OfflineDeviceViewModel AssignmentTargetConfig
        {
            get
            {
                return m_assignmentTargetConfig;
            }

            private set
            {
                m_assignmentTargetConfig = value;
                OnPropertyChanged("AssignmentTargetConfig");
                OnPropertyChanged("IsPerformingAssignment");
            }
        }

        /// <summary>
        /// True only when both ends are set; calling StartAssignment with either argument null
        /// leaves it false.
        /// </summary>
        public bool IsPerformingAssignment => AssignmentSourceDevice != null && AssignmentTargetConfig != null;

        private bool m_isEditMode = false;
        public bool IsEditMode
        {
            get
            {
                return m_isEditMode;
            }

            set
            {
                // Notifies only on an actual change, so assigning the current value raises
                // nothing.
                if (m_isEditMode != value)
                {
                    m_isEditMode = value;
                    OnPropertyChanged("IsEditMode");
                }
            }
        }

        private void LinkActualDeviceViewModel(RemoteDeviceViewModel device)
        {
            // Works on a copy of the registry's device list. FirstOrDefault returns null when
            // nothing matches, which clears any earlier link; when several devices match, the
            // first one in the copy wins.
            var danteDevices = DanteEnvironment.DanteDevicesRegistry.GetDeviceViewModelsCopy();
            device.ActualDeviceViewModel = danteDevices.FirstOrDefault((danteDevice) => danteDevice.Matches(device));
        }

        private void LinkRemoteDevices()
        {
            foreach (var device in SolraLorRemoteDevices.Devices) LinkActualDeviceViewModel(device);
        }

        private void LinkOfflineDevices()
        {
            foreach (var offlineDevice in OfflineDevices.Devices) LinkActualDeviceViewModel(offlineDevice);
        }

        private void OnValidDevicesCollectionChanged(object sender, EventArgs e)
        {
            // A registry change can affect any link, so both lists are relinked.
            LinkRemoteDevices();
            LinkOfflineDevices();
        }

        private void OnRemoteDevicesCollectionChanged(object sender, EventArgs e)
        {
            // Only the remote devices need relinking here.
            LinkRemoteDevices();
        }

        private void OnOfflineDevicesCollectionChanged(object sender, EventArgs e)
        {
            // Every offline device is relinked, not just the ones that changed.
            LinkOfflineDevices();

            // On a Remove action, the uids of the removed configurations are dropped from the
            // editing set. Other actions, Reset included, remove nothing from it.
            if (e is NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs && notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove)
                foreach (var oldItem in notifyCollectionChangedEventArgs.OldItems)
                    if (oldItem is OfflineDeviceViewModel offlineDeviceViewModel &&
                        EditingOfflineDevices.Contains(offlineDeviceViewModel.Uid))
                        RemoveEditingOfflineDevice(offlineDeviceViewModel.Uid);

            // Raised after pruning, because removed devices can change whether any edited uid is
            // browsed.
            OnPropertyChanged("AnyBrowsedEditingOfflineDevices");
        }

        public void StartAssignment(RemoteDeviceViewModel sourceDevice, OfflineDeviceViewModel targetConfig)
        {
            // The source is set before the target, so IsPerformingAssignment can turn true only on
            // the second assignment.
            AssignmentSourceDevice = sourceDevice;
            AssignmentTargetConfig = targetConfig;
        }

        public void CancelAssignment()
        {
            AssignmentSourceDevice = null;
            AssignmentTargetConfig = null;
        }

        public void AddEditingOfflineDevice(ushort uid)
        {
            // There is no duplicate check: adding a uid twice stores it twice, and Remove then
            // drops only one occurrence.
            m_editingOfflineDevices.Add(uid);
        }

        public void RemoveEditingOfflineDevice(ushort uid)
        {
            m_editingOfflineDevices.Remove(uid);
        }

        public void DeleteEditDevices()
        {
            // Deletes every selected configuration, then clears the selection. Removal events from
            // OfflineDevices also try to remove these uids, so this loop runs over a copy of the
            // collection.
            foreach (var uid in m_editingOfflineDevices.ToList()) OfflineDevices.DeleteConfiguration(uid);

            // Clear empties whatever the removal events did not already take out.
            m_editingOfflineDevices.Clear();
        }

        public void UnlinkEditDevices()
        {
            // Unlike DeleteEditDevices, this method does not clear the editing set.
            foreach (var uid in m_editingOfflineDevices) OfflineDevices.UnlinkDeviceFromConfiguration(uid);
        }

        public override void Load()
        {
            // The base loads first; the reporting child is then loaded inside its own scope, which
            // the using block disposes afterwards.
            base.Load();
            // Reporting assigners get the "DualDomainRoutingReporting." prefix, on the console's
            // reporting functions.
            using (var assignerScope = new AssignerScope
                                       {
                                           NamePrefix = "DualDomainRoutingReporting.",
                                           Regularity = AssignerRegularity.PerConsole
                                       }
            ) DualDomainRoutingReporting.LoadInScope(assignerScope);
        }

        /// <summary>
        /// Browse state is owned by OfflineDevices; this method only forwards the uid.
        /// </summary>
        private bool IsDeviceBrowsed(ushort uid)
        {
            return OfflineDevices.IsDeviceBrowsed(uid);
        }
    }
}
