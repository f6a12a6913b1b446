/*
 * Publishes version data and update commands for the system's software and firmware components
 * over the assigner network, and routes a user's update request to the matching command. The
 * constructor hands a new ActionSiteLineContext to the base class, and LiveVersionDataCache reads
 * it back as VersionDataCache so each version-data line shares that one cache.
 * ConfigureAssignerControls pairs each control with a network function id, adds the backup DSP
 * entries only when redundant DSP is supported, and assigns every pair at the CRM location. It
 * also stores the update controls in the properties that DoUpdate, EditSelection and ExtractMemory
 * send through, so configuration must run before any update request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DanteStageBoxGUI;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using ViewModel;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Update software for the control system.
    /// </summary>
    public class LiveUpdater : ConsoleUpdater
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveUpdater" /> class.
        /// </summary>
        public LiveUpdater() : base((new ActionSiteLineContext()))
        {
        }

        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource TheTrace = new SeverityTraceSource("LiveUpdater", SourceLevels.Information);

        /// <summary>
        /// ControlSoftware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl ControlSoftwareUpdateControl { get; set; }

        /// <summary>
        /// MainDsp020CardFirmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl MainDsp020CardFirmwareUpdateControl { get; set; }

        /// <summary>
        /// BackupDsp020CardFirmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl BackupDsp020CardFirmwareUpdateControl { get; set; }

        /// <summary>
        /// MainDspBrooklynSoftware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl MainDspBrooklynSoftwareUpdateControl { get; set; }

        /// <summary>
        /// BackupDspBrooklynSoftware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl BackupDspBrooklynSoftwareUpdateControl { get; set; }

        /// <summary>
        /// External051Card1Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External051Card1FirmwareUpdateControl { get; set; }

        /// <summary>
        /// External051Card2Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External051Card2FirmwareUpdateControl { get; set; }

        /// <summary>
        /// External051Card3Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External051Card3FirmwareUpdateControl { get; set; }

        /// <summary>
        /// External051Card4Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External051Card4FirmwareUpdateControl { get; set; }

        /// <summary>
        /// Internal051Card1Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl Internal051Card1FirmwareUpdateControl { get; set; }

        /// <summary>
        /// Internal051Card2Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl Internal051Card2FirmwareUpdateControl { get; set; }

        /// <summary>
        /// External151Card1Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External151Card1FirmwareUpdateControl { get; set; }

        /// <summary>
        /// External151Card2Firmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl External151Card2FirmwareUpdateControl { get; set; }

        /// <summary>
        /// IO DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl IOUpdateControl { get; set; }

        /// <summary>
        /// SyncCardFirmware DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl SyncCardFirmwareUpdateControl { get; set; }

        /// <summary>
        /// Tile DoUpdate.
        /// </summary>
        private DoUpdateAssignerControl TileFirmwareUpdateControl { get; set; }

        /// <summary>
        /// Get the object caching the version data in the format used by GUI implementation.
        /// </summary>
        private ActionSiteLineContext LiveVersionDataCache
        {
            get
            {
                // The as cast yields null rather than throwing when VersionDataCache is missing or
                // of another type, so the assert on the next line is the only check that the base
                // class still holds an ActionSiteLineContext.
                ActionSiteLineContext result = VersionDataCache as ActionSiteLineContext;
                PriroraAssert.Assert(result != null);

                // If the assert does not halt execution, this returns null and every
                // LineSetLineContext built in ConfigureAssignerControls receives a null cache.
                return result;
            }
        }

        /// <summary>
        /// Gets the type that defines the stored components.
        /// </summary>
        public override Type VersionedComponentType
        {
            // The same enum is the type argument DoUpdate passes to VersionDataTable.GetComponent,
            // so a specifier converts into one of the VersionedComponent values handled by its
            // switch.
            get { return typeof (VersionedComponent); }
        }

        /// <summary>
        /// Configure the assigner controls. The inheriting class should also create any required output
        /// downsamplers at this point and call this implementation before adding assigner controls.
        /// </summary>
        protected override void ConfigureAssignerControls()
        {
            // Each entry pairs a freshly built control with its network function id, and the
            // update-control properties are assigned inside the initializer so DoUpdate can reach
            // them later. A component's version-data line and its update control use the same
            // regularity, numbers and location. For example, External051 card 3 has cache index 2
            // and numbers 2 and 1 on both its data entry and its update entry. The MainDspSoftware
            // and SyncCardCoreFirmware entries get version data only and no update control. The
            // IODoUpdate control is the only one built with the SplitIcon handler.
            var controlsAndData = new Dictionary<AssignableControl, NetworkFunctionId>
            {
                // VersionDataTable automatically gets updated when VersionData is sent, so no need to connect it.
                {
                    new LineSetLineContext(VersionedComponent.ControlSoftware, "ControlSoftwareVersionData",
                            LiveVersionDataCache), BuildNetworkFunctionId("ControlSoftwareVersionData",
                            AssignerRegularity.NotRegular, 0, 0, DspClassFactory.CONTROL_SOFTWARE_LOCATION)
                },
                {
                    ControlSoftwareUpdateControl = BuildDoUpdateControl("ControlSoftwareUpdate"),
                    BuildNetworkFunctionId("ControlSoftwareUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.CONTROL_SOFTWARE_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.MainDspSoftware,
                        "MainDspSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("MainDspSoftwareVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.MainDsp020CardFirmware,
                        "MainDsp020CardVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("MainDsp020CardVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    MainDsp020CardFirmwareUpdateControl = BuildDoUpdateControl("MainDsp020CardFirmwareUpdate"),
                    BuildNetworkFunctionId("MainDsp020CardFirmwareUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.MainDspBrooklynSoftware, "MainDspBrooklynSoftwareVersionData",
                            LiveVersionDataCache),
                    BuildNetworkFunctionId("MainDspBrooklynSoftwareVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
                { 
                    MainDspBrooklynSoftwareUpdateControl = BuildDoUpdateControl("MainDspBrooklynSoftwareExport"),
                    BuildNetworkFunctionId("MainDspBrooklynSoftwareExport", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External051Card1Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 0),
                    BuildNetworkFunctionId("External051CardVersionData", AssignerRegularity.FirstCluster,
                        1, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    External051Card1FirmwareUpdateControl = BuildDoUpdateControl("External051CardFirmwareUpdate"),
                    BuildNetworkFunctionId("External051CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        1, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External051Card2Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 1),
                    BuildNetworkFunctionId("External051CardVersionData", AssignerRegularity.FirstCluster,
                        1, 2, DspClassFactory.FAB_LOCATION)
                },
                {
                    External051Card2FirmwareUpdateControl = BuildDoUpdateControl("External051CardFirmwareUpdate", 1),
                    BuildNetworkFunctionId("External051CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        1, 2, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External051Card3Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 2),
                    BuildNetworkFunctionId("External051CardVersionData", AssignerRegularity.FirstCluster,
                        2, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    External051Card3FirmwareUpdateControl = BuildDoUpdateControl("External051CardFirmwareUpdate", 2),
                    BuildNetworkFunctionId("External051CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        2, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External051Card4Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 3),
                    BuildNetworkFunctionId("External051CardVersionData", AssignerRegularity.FirstCluster,
                        2, 2, DspClassFactory.FAB_LOCATION)
                },
                {
                    External051Card4FirmwareUpdateControl = BuildDoUpdateControl("External051CardFirmwareUpdate", 3),
                    BuildNetworkFunctionId("External051CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        2, 2, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.Internal051Card1Firmware,
                        "Internal051CardFirmwareVersionData", LiveVersionDataCache), BuildNetworkFunctionId(
                            "Internal051CardFirmwareVersionData", AssignerRegularity.NotRegular,
                            0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    Internal051Card1FirmwareUpdateControl = BuildDoUpdateControl("Internal051CardFirmwareUpdate"),
                    BuildNetworkFunctionId("Internal051CardFirmwareUpdate",
                        AssignerRegularity.NotRegular, 0, 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.Internal051Card2Firmware,
                        "Internal051CardFirmwareVersionData", LiveVersionDataCache, 1), BuildNetworkFunctionId(
                            "Internal051CardFirmwareVersionData", AssignerRegularity.NotRegular,
                            0, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    Internal051Card2FirmwareUpdateControl = BuildDoUpdateControl("Internal051CardFirmwareUpdate", 1),
                    BuildNetworkFunctionId("Internal051CardFirmwareUpdate",
                        AssignerRegularity.NotRegular, 0, 1, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External151Card1Firmware,
                        "External151Card1VersionData", LiveVersionDataCache, 0), BuildNetworkFunctionId(
                            "External151CardVersionData", AssignerRegularity.FirstCluster,
                            AssignerRegularity.FirstCluster.ToRegular(0), 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    External151Card1FirmwareUpdateControl = BuildDoUpdateControl("External151Card1FirmwareUpdate"),
                    BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        AssignerRegularity.FirstCluster.ToRegular(0), 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.External151Card2Firmware,
                        "External151Card2VersionData", LiveVersionDataCache, 0), BuildNetworkFunctionId(
                            "External151CardVersionData", AssignerRegularity.FirstCluster,
                            AssignerRegularity.FirstCluster.ToRegular(1), 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    External151Card2FirmwareUpdateControl = BuildDoUpdateControl("External151Card2FirmwareUpdate"),
                    BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.FirstCluster,
                        AssignerRegularity.FirstCluster.ToRegular(1), 0, DspClassFactory.FAB_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.SyncCardFirmware,
                        "SyncCardFirmwareVersionData", LiveVersionDataCache), BuildNetworkFunctionId(
                            "SyncCardFirmwareVersionData", AssignerRegularity.NotRegular,
                            0, 0, DspClassFactory.AUXILIARY_LOCATION)
                },
                {
                    SyncCardFirmwareUpdateControl = BuildDoUpdateControl("SyncCardFirmwareUpdate"),
                    BuildNetworkFunctionId("SyncCardFirmwareUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.AUXILIARY_LOCATION)
                },
                {
                    new LineSetLineContext(VersionedComponent.SyncCardCoreFirmware,
                        "SyncCardCoreFirmwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("SyncCardCoreFirmwareVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.AUXILIARY_LOCATION)
                },
                { 
                    new LineSetLineContext(VersionedComponent.TileFirmware,
                        "TileFirmwareVersionData", LiveVersionDataCache), BuildNetworkFunctionId(
                            "TileFirmwareVersionData", AssignerRegularity.NotRegular,
                            0, 0, DspClassFactory.AUXILIARY_LOCATION)
                },
                {
                    TileFirmwareUpdateControl = BuildDoUpdateControl("TileFirmwareUpdate"),
                    BuildNetworkFunctionId("TileFirmwareUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.AUXILIARY_LOCATION)
                },
                { 
                    IOUpdateControl = BuildDoUpdateControl("IODoUpdate", 0, SplitIcon),
                    BuildNetworkFunctionId("IODoUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION)
                },
            };

            // When this is not true, the backup DSP entries are never added and the
            // BackupDsp020CardFirmware and BackupDspBrooklynSoftware update properties stay null.
            // That is why DoUpdate uses the null-conditional operator for those two and no other
            // component.
            if (Options.Options.SupportsRedundantDsp == true)
            {
                // Added with Add after the initializer, so a key equal to one already in the
                // dictionary would throw ArgumentException here, as it would in the initializer.
                controlsAndData.Add(
                    new LineSetLineContext(VersionedComponent.BackupDspSoftware,
                        "BackupDspSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("BackupDspSoftwareVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION));

                controlsAndData.Add(
                    new LineSetLineContext(VersionedComponent.BackupDspBrooklynSoftware,
                        "BackupDspBrooklynSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("BackupDspBrooklynSoftwareVersionData", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION));

                // The assignment inside the argument stores the control in its property and passes
                // the same object as the dictionary key, so the instance DoUpdate sends through is
                // the one that gets assigned.
                controlsAndData.Add(this.BackupDspBrooklynSoftwareUpdateControl =
                        BuildDoUpdateControl("BackupDspBrooklynSoftwareExport"),
                    BuildNetworkFunctionId("BackupDspBrooklynSoftwareExport", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION));
                // Backup DSP 020 card version data uses the same NotRegular, 0, 0 and FAB_LOCATION
                // values as the main DSP 020 card entry.
                controlsAndData.Add(
                    new LineSetLineContext(VersionedComponent.BackupDsp020CardFirmware,
                        "BackupDsp020CardVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId("BackupDsp020CardVersionData",
                        AssignerRegularity.NotRegular, 0, 0, DspClassFactory.FAB_LOCATION));
                // Stored the same way as the Brooklyn export control above. It stays null when
                // redundant DSP is not supported.
                controlsAndData.Add(this.BackupDsp020CardFirmwareUpdateControl =
                        BuildDoUpdateControl("BackupDsp020CardFirmwareUpdate"),
                    BuildNetworkFunctionId("BackupDsp020CardFirmwareUpdate", AssignerRegularity.NotRegular,
                        0, 0, DspClassFactory.FAB_LOCATION));
            }
            
            // Each pair is registered by the control's Id at the CRM location, using the function
            // id and that id's own Location. Entries added in the redundant branch are therefore
            // registered exactly like those from the initializer.
            foreach (var data in controlsAndData)
            {
                Assigner.TheAssigner.AssignById(data.Key.Id, AssignerControlLocation.CRM, data.Value,
                    data.Value.Location);
            }
        }

        /// <summary>
        /// Special behaviour for IO icon click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void SplitIcon(object sender, EventArgs e)
        {
            // The handler receives the clicked control as sender. A sender of any other type gives
            // null, which the assert reports.
            DoUpdateAssignerControl control = sender as DoUpdateAssignerControl;
            PriroraAssert.Assert(control != null);

            // This null check keeps the handler from throwing when the assert does not stop
            // execution. A wrong sender simply leaves the flag unchanged.
            if (control != null)
            {
                // The flag becomes true only for InputValidity.Valid and false for every other
                // validity. It therefore follows the IO control's current input state on each
                // click.
                LiveVersionDataCache.AllowUpdateOfRemoteComponents = control.InputValidity == InputValidity.Valid;
            }
        }

        /// <summary>
        /// Update the given component.
        /// </summary>
        /// <param name="specifier">An enum type specifying a component.</param>
        public override void DoUpdate(VersionedComponentSpecifier specifier)
        {
            // Converts the generic specifier into this updater's enum. The same specifier is
            // passed on to EditSelection and ExtractMemory, which need its address parts and not
            // just the component.
            VersionedComponent component = VersionDataTable.GetComponent<VersionedComponent>(specifier);

            // Logged before dispatch, so the request is traced even for components whose case does
            // nothing.
            TheTrace.TraceInformation("User requested update of component {0}", component);

            // The switch has no default. Any component not listed, such as SyncCardCoreFirmware,
            // falls out of it without sending anything and without an error.
            switch (component)
            {
                case VersionedComponent.ControlSoftware:
                    // Control software is the only component sent a BoolValueEventArgs, carrying
                    // false. All other direct update controls are sent an empty ValueEventArgs.
                    ControlSoftwareUpdateControl.Send(new BoolValueEventArgs(false));
                    break;
                case VersionedComponent.MainDsp020CardFirmware:
                    // Cases that call Send directly assume ConfigureAssignerControls has already
                    // set the property. Before that, the property is null and the call throws
                    // NullReferenceException.
                    MainDsp020CardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspBrooklynSoftware:
                    MainDspBrooklynSoftwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDsp020CardFirmware:
                    // The null-conditional send turns the request into a no-op when redundant DSP
                    // is unsupported, because this control was never built.
                    BackupDsp020CardFirmwareUpdateControl?.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspBrooklynSoftware:
                    // Same guard as the backup 020 card case above. The property is set only in
                    // the redundant DSP branch of ConfigureAssignerControls.
                    BackupDspBrooklynSoftwareUpdateControl?.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External051Card1Firmware:
                    // The four External051 cards each send through their own control. These were
                    // built with BuildDoUpdateControl indices 0 (default), 1, 2 and 3 under the
                    // same function name.
                    External051Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External051Card2Firmware:
                    External051Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External051Card3Firmware:
                    External051Card3FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External051Card4Firmware:
                    External051Card4FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                // InternalA and InternalB share one path. They go through the IO update control
                // with the flag set, so the last element of the message is 1.
                case VersionedComponent.InternalA:
                case VersionedComponent.InternalB:
                    ExtractMemory(specifier, true);
                    break;
                // RemoteIO uses the same IO control and message layout as InternalA and InternalB,
                // but with the flag cleared, so the last element is 0.
                case VersionedComponent.RemoteIO:
                    ExtractMemory(specifier, false);
                    break;
                case VersionedComponent.SyncCardFirmware:
                    SyncCardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.TileFirmware:
                    // Tile firmware is not sent an empty argument. EditSelection instead builds a
                    // one-element list from the specifier's third address.
                    EditSelection(specifier);
                    break;
                case VersionedComponent.Internal051Card1Firmware:
                    // Internal051 card 2 uses its own control built with index 1. Card 1 uses the
                    // default index.
                    Internal051Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.Internal051Card2Firmware:
                    Internal051Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card1Firmware:
                    // Each External151 card has its own control and its own function-id number
                    // from FirstCluster.ToRegular(0) or ToRegular(1), so card 1 and card 2 go to
                    // different targets.
                    External151Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card2Firmware:
                    External151Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                // These components are listed explicitly so that a request for them is traced and
                // then ignored. MainDspSoftware and BackupDspSoftware have version-data lines but
                // no update control.
                case VersionedComponent.WindowsEmbedded:
                case VersionedComponent.MainDspSoftware:
                case VersionedComponent.BackupDspSoftware:
                case VersionedComponent.KvmCardFirmware:
                case VersionedComponent.MainDsp120CardFirmware:
                case VersionedComponent.BackupDsp120CardFirmware:
                    // Do nothing.
                    break;
            }
        }

        /// <summary>
        /// Edit the given selection. This method is called when TileFirmware update is asked for.
        /// </summary>
        /// <param name="specifier">An enum type specifying a component.</param>
        private void EditSelection(VersionedComponentSpecifier specifier)
        {
            int firstAddress;
            int secondAddress;
            int thirdAddress;
            // GetSpecifiers splits the specifier into three addresses through out parameters. Only
            // the third one is used here.
            VersionDataTable.GetSpecifiers(specifier, out firstAddress, out secondAddress, out thirdAddress);
            // The message carries just the third address. For example, a specifier whose addresses
            // are 4, 7 and 9 sends the list [9], and the first two values are discarded.
            List<int> message = new List<int>
            {
                thirdAddress
            };
            // Sent through the tile control set in ConfigureAssignerControls. Calling this before
            // configuration throws because the property is still null.
            TileFirmwareUpdateControl.Send(new IntListValueEventArgs(message));
        }

        /// <summary>
        /// Extract memory from the given selection.
        /// </summary>
        /// <param name="specifier">An enum type specifying a component.</param>
        /// <param name="doExtString">Flag to set what the IO card updates</param>
        private void ExtractMemory(VersionedComponentSpecifier specifier, bool doExtString)
        {
            int firstAddress;
            int secondAddress;
            int thirdAddress;
            // The same three-address split as EditSelection, but here all three values are kept
            // and sent in order.
            VersionDataTable.GetSpecifiers(specifier, out firstAddress, out secondAddress, out thirdAddress);
            // The message layout is first, second and third address, then the flag as 1 or 0. For
            // example, InternalA with addresses 1, 2 and 3 sends [1, 2, 3, 1], and RemoteIO with
            // the same addresses sends [1, 2, 3, 0].
            List<int> message = new List<int>
            {
                firstAddress,
                secondAddress,
                thirdAddress,
                doExtString ? 1 : 0
            };
            // IOUpdateControl is the IODoUpdate control built with the SplitIcon handler, so all
            // three IO-related components in DoUpdate share this single network function.
            IOUpdateControl.Send(new IntListValueEventArgs(message));
        }
    }
}
