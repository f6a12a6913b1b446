/*
 * Binds versioned components to network functions and turns a user's update request into a message
 * on the matching control. ConfigureAssignerControls creates a version-data control for every
 * component, each reading from the one BroadcastVersionDataCache handed to the base class. It also
 * creates an update-trigger control for each component that can be updated and registers every
 * control with the global assigner under a network function id. DoUpdate later resolves a
 * specifier to a VersionedComponent and sends a payload through the stored trigger control, so
 * ConfigureAssignerControls must have run first. Backup DSP controls exist only when redundant DSP
 * support is enabled at configuration time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using NetworkFunctionIdDictionary = System.Collections.Generic.Dictionary<PRIRORA.AssignerLib.AssignableControl, PRIRORA.NetworkTypes.NetworkFunctionId>;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Specialises the base updater with the VersionedComponent enum and a
    /// BroadcastVersionDataCache, and supplies the component-to-network wiring and the update
    /// dispatch the base class leaves abstract.
    /// </summary>
    public class BroadcastUpdater : ConsoleUpdater
    {
        /// <summary>
        /// Static, so every instance logs through one source; at SourceLevels.Information both the
        /// TraceInformation call in DoUpdate and the Error event in UpdateTileFirmware are emitted.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new GuiSeverityTraceSource("BroadcastUpdater", SourceLevels.Information);

        #region DoUpdateAssignerControls

        /// <summary>
        /// Trigger controls are stored because DoUpdate must reach them later; version-data
        /// controls are not kept, since after registration nothing here touches them again. Each
        /// property stays null until ConfigureAssignerControls assigns it.
        /// </summary>
        DoUpdateAssignerControl ControlSoftwareUpdateControl { get; set; }

        DoUpdateAssignerControl MeterBridgeSoftwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDsp120CardUpdateControl { get; set; }

        /// <summary>
        /// Set only inside the redundant-DSP branch of ConfigureAssignerControls; without that
        /// support it stays null, like the other BackupDsp trigger properties.
        /// </summary>
        DoUpdateAssignerControl BackupDsp120CardUpdateControl { get; set; }

        /// <summary>
        /// Unlike the other triggers, this one is sent an IntListValueEventArgs carrying a card
        /// number rather than an empty ValueEventArgs; see UpdateTileFirmware.
        /// </summary>
        DoUpdateAssignerControl TileFirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl KvmCardFirmwareUpdateControl { get; set; }

        /// <summary>
        /// The six External151 triggers map one to one onto card indexes 0 to 5 in their network
        /// function ids.
        /// </summary>
        DoUpdateAssignerControl External151Card1FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl External151Card2FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl External151Card3FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl External151Card4FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl External151Card5FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl External151Card6FirmwareUpdateControl { get; set; }

        /// <summary>
        /// The six main and six backup D124 triggers are all registered with identical
        /// BuildNetworkFunctionId arguments, so only the control instance tells one card's trigger
        /// from another's.
        /// </summary>
        DoUpdateAssignerControl MainDspD124Card1FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDspD124Card2FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDspD124Card3FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDspD124Card4FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDspD124Card5FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl MainDspD124Card6FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card1FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card2FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card3FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card4FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card5FirmwareUpdateControl { get; set; }

        DoUpdateAssignerControl BackupDspD124Card6FirmwareUpdateControl { get; set; }

        /// <summary>
        /// The sync card has this trigger, but the sync card core component gets only a
        /// version-data control, so it has no update path here.
        /// </summary>
        DoUpdateAssignerControl SyncCardFirmwareUpdateControl { get; set; }

        #endregion

        /// <summary>
        /// The cache is created here and passed to the base, so the base's VersionDataCache and the
        /// BroadcastVersionDataCache view below refer to this one object.
        /// </summary>
        public BroadcastUpdater()
            : base(new BroadcastVersionDataCache())
        {
        }

        /// <summary>
        /// Uses an "as" cast, so it yields null rather than throwing if VersionDataCache ever holds
        /// another cache type. Each VersionDataListAssignerControl is given this value at
        /// construction.
        /// </summary>
        BroadcastVersionDataCache BroadcastVersionDataCache => VersionDataCache as BroadcastVersionDataCache;

        /// <summary>
        /// Tells the base which enum the specifiers resolve to; it matches the type argument
        /// DoUpdate passes to VersionDataTable.GetComponent.
        /// </summary>
        public override Type VersionedComponentType => typeof(VersionedComponent);

        /// <summary>
        /// Registration happens in two passes. The always-present components are wired first. The
        /// backup DSP components are wired second, and only when the options allow a redundant DSP.
        /// Both passes assign the trigger properties inside the collection initialisers, so
        /// DoUpdate depends on this method having run.
        /// </summary>
        protected override void ConfigureAssignerControls()
        {
            // Keys are freshly created control instances, so no duplicate-key exception can arise
            // from the initialiser. The meter bridge entries reuse the control-software function
            // names and differ only by AssignerFunctionLocation.MeterBridge. The External151
            // entries use Input regularity with regular indexes from ToRegular(Input, 0) through
            // ToRegular(Input, 5). The D124 version-data entries use Min(Reflected) and pass the
            // card number 0 to 5 as the fourth argument instead.
            var automaticAssigner = new NetworkFunctionIdDictionary
            {
                { new VersionDataListAssignerControl(VersionedComponent.ControlSoftware, "ControlSoftwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("ControlSoftwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.MasterController) },

                { ControlSoftwareUpdateControl = BuildDoUpdateControl("ControlSoftwareUpdate"), BuildNetworkFunctionId("ControlSoftwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.MasterController) },

                { new VersionDataListAssignerControl(VersionedComponent.MeterBridgeSoftware, "MeterBridgeSoftwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("ControlSoftwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.MeterBridge) },

                { MeterBridgeSoftwareUpdateControl = BuildDoUpdateControl("MeterBridgeSoftwareUpdate"), BuildNetworkFunctionId("ControlSoftwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.MeterBridge) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspSoftware, "MainDspSoftwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspSoftwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDsp120CardFirmware, "MainDsp120CardVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDsp120CardVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { MainDsp120CardUpdateControl = BuildDoUpdateControl("MainDsp120CardFirmwareUpdate"), BuildNetworkFunctionId("MainDsp120CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.TileFirmware, "TileFirmwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("TileFirmwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { TileFirmwareUpdateControl = BuildDoUpdateControl("TileFirmwareUpdate"), BuildNetworkFunctionId("TileFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { new VersionDataListAssignerControl(VersionedComponent.KvmCardFirmware, "KvmCardFirmwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("KvmCardFirmwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { KvmCardFirmwareUpdateControl = BuildDoUpdateControl("KvmCardFirmwareUpdate"), BuildNetworkFunctionId("KvmCardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card1Firmware, "External151Card1VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 0), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card1FirmwareUpdateControl = BuildDoUpdateControl("External151Card1FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 0), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card2Firmware, "External151Card2VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 1), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card2FirmwareUpdateControl = BuildDoUpdateControl("External151Card2FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 1), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card3Firmware, "External151Card3VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 2), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card3FirmwareUpdateControl = BuildDoUpdateControl("External151Card3FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 2), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card4Firmware, "External151Card4VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 3), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card4FirmwareUpdateControl = BuildDoUpdateControl("External151Card4FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 3), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card5Firmware, "External151Card5VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 4), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card5FirmwareUpdateControl = BuildDoUpdateControl("External151Card5FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 4), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.External151Card6Firmware, "External151Card6VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("External151CardVersionData", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 5), 0, AssignerFunctionLocation.DspUnit) },

                { External151Card6FirmwareUpdateControl = BuildDoUpdateControl("External151Card6FirmwareUpdate"), BuildNetworkFunctionId("External151CardFirmwareUpdate", AssignerRegularity.Input, AssignerRegularityHelper.ToRegular(AssignerRegularity.Input, 5), 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card1Firmware, "MainDspD124Card1VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 0, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card1FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card1FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card2Firmware, "MainDspD124Card2VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 1, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card2FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card2FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card3Firmware, "MainDspD124Card3VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 2, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card3FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card3FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card4Firmware, "MainDspD124Card4VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 3, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card4FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card4FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card5Firmware, "MainDspD124Card5VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 4, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card5FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card5FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.MainDspD124Card6Firmware, "MainDspD124Card6VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("MainDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min(AssignerRegularity.Reflected), 5, AssignerFunctionLocation.DspUnit) },

                { MainDspD124Card6FirmwareUpdateControl = BuildDoUpdateControl("MainDspD124Card6FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                { new VersionDataListAssignerControl(VersionedComponent.SyncCardFirmware, "SyncCardFirmwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("SyncCardFirmwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { SyncCardFirmwareUpdateControl = BuildDoUpdateControl("SyncCardFirmwareUpdate"), BuildNetworkFunctionId("SyncCardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },

                { new VersionDataListAssignerControl(VersionedComponent.SyncCardCoreFirmware, "SyncCardCoreFirmwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("SyncCardCoreFirmwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.Processing) },
            };

            // Registration goes through each control's Id, not the control object, so the assigner
            // connects the network function to whatever is registered under that Id.
            foreach (KeyValuePair<AssignableControl, NetworkFunctionId> pair in automaticAssigner)
            {
                Assigner.TheAssigner.AssignById(pair.Key.Id, pair.Value);
            }

            // When this is false, the BackupDsp trigger properties remain null and no backup
            // version-data controls are registered.
            if (Options.Options.SupportsRedundantDsp)
            {
                // Mirrors the main DSP layout: software version, 120 card version plus trigger,
                // then six D124 card version/trigger pairs. Card indexes 0 to 5 appear as the
                // fourth BuildNetworkFunctionId argument of the version-data entries.
                var inputBackupDSPAssigner = new NetworkFunctionIdDictionary
                {
                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspSoftware, "BackupDspSoftwareVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspSoftwareVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDsp120CardFirmware, "BackupDsp120CardVersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDsp120CardVersionData", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { BackupDsp120CardUpdateControl = BuildDoUpdateControl("BackupDsp120CardFirmwareUpdate"), BuildNetworkFunctionId("BackupDsp120CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card1Firmware, "BackupDspD124Card1VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 0, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card1FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card1FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card2Firmware, "BackupDspD124Card2VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 1, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card2FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card2FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card3Firmware, "BackupDspD124Card3VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 2, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card3FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card3FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card4Firmware, "BackupDspD124Card4VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 3, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card4FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card4FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card5Firmware, "BackupDspD124Card5VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 4, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card5FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card5FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },

                    { new VersionDataListAssignerControl(VersionedComponent.BackupDspD124Card6Firmware, "BackupDspD124Card6VersionData", BroadcastVersionDataCache), BuildNetworkFunctionId("BackupDspD124CardVersionData", AssignerRegularity.Reflected, AssignerRegularityHelper.Min( AssignerRegularity.Reflected), 5, AssignerFunctionLocation.DspUnit) },

                    { BackupDspD124Card6FirmwareUpdateControl = BuildDoUpdateControl("BackupDspD124Card6FirmwareUpdate"), BuildNetworkFunctionId("D124CardFirmwareUpdate", AssignerRegularity.Reflected, 0, 0, AssignerFunctionLocation.DspUnit) },
                };

                // Same registration step as for the main set, run only for the backup controls
                // built just above.
                foreach (KeyValuePair<AssignableControl, NetworkFunctionId> pair in inputBackupDSPAssigner)
                {
                    Assigner.TheAssigner.AssignById(pair.Key.Id, pair.Value);
                }
            }
        }

        /// <summary>
        /// Looks up the component once, logs the request, then sends on the trigger control for
        /// that component. Components with no case below fall out of the switch after logging and
        /// send nothing: the main DSP software, the backup DSP software, the sync card core
        /// firmware and any value not listed.
        /// </summary>
        public override void DoUpdate(VersionedComponentSpecifier specifier)
        {
            // The specifier is resolved to the enum declared by VersionedComponentType;
            // UpdateTileFirmware later looks up the same specifier again to reach its full
            // VersionData.
            var versionedComponent = VersionDataTable.GetComponent<VersionedComponent>(specifier);
            // Logged before dispatch, so an entry appears even for components that have no update
            // case.
            traceSource.TraceInformation("User requested update of component {0}", versionedComponent);
            switch (versionedComponent)
            {
                // The control software and meter bridge triggers are the only ones sent a boolean
                // payload, false here and true in the next case. The two share the same function
                // names and differ by location.
                case VersionedComponent.ControlSoftware:
                    ControlSoftwareUpdateControl.Send(new BoolValueEventArgs(false));
                    break;
                case VersionedComponent.MeterBridgeSoftware:
                    MeterBridgeSoftwareUpdateControl.Send(new BoolValueEventArgs(true));
                    break;
                // Needs ConfigureAssignerControls to have set this property; calling it beforehand
                // leaves the property null and the Send call throws.
                case VersionedComponent.MainDsp120CardFirmware:
                    MainDsp120CardUpdateControl.Send(new ValueEventArgs());
                    break;
                // Reachable only if redundant DSP support was enabled when the controls were
                // configured; otherwise this property, like the other BackupDsp triggers, is still
                // null.
                case VersionedComponent.BackupDsp120CardFirmware:
                    BackupDsp120CardUpdateControl.Send(new ValueEventArgs());
                    break;
                // Tile firmware needs the card number from the version data, so it goes through a
                // helper instead of a direct Send.
                case VersionedComponent.TileFirmware:
                    UpdateTileFirmware(specifier);
                    break;
                case VersionedComponent.KvmCardFirmware:
                    KvmCardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card1Firmware:
                    External151Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card2Firmware:
                    External151Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card3Firmware:
                    External151Card3FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card4Firmware:
                    External151Card4FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card5Firmware:
                    External151Card5FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External151Card6Firmware:
                    External151Card6FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                // Each D124 case picks its own trigger control; the network function id is
                // identical across all twelve D124 triggers, so the dispatch depends on choosing
                // the right instance here.
                case VersionedComponent.MainDspD124Card1Firmware:
                    MainDspD124Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspD124Card2Firmware:
                    MainDspD124Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspD124Card3Firmware:
                    MainDspD124Card3FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspD124Card4Firmware:
                    MainDspD124Card4FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspD124Card5Firmware:
                    MainDspD124Card5FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.MainDspD124Card6Firmware:
                    MainDspD124Card6FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card1Firmware:
                    BackupDspD124Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card2Firmware:
                    BackupDspD124Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card3Firmware:
                    BackupDspD124Card3FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card4Firmware:
                    BackupDspD124Card4FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card5Firmware:
                    BackupDspD124Card5FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.BackupDspD124Card6Firmware:
                    BackupDspD124Card6FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                // Last handled case; the enum's other members end in the implicit default and send
                // nothing.
                case VersionedComponent.SyncCardFirmware:
                    SyncCardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
            }
        }

        /// <summary>
        /// Builds the tile update payload from the component's own version data. If the lookup
        /// fails, it logs an error and sends nothing, so the update is silently not requested as
        /// far as the caller can tell.
        /// </summary>
        void UpdateTileFirmware(VersionedComponentSpecifier specifier)
        {
            VersionData versionData;
            // Uses a Try lookup, so a missing entry takes the else branch rather than throwing.
            if (VersionDataTable.TryGetVersionData(specifier, out versionData))
            {
                // Wraps the single card number in a list because the trigger accepts
                // IntListValueEventArgs. For example, Card 3 gives a list holding one element, 3.
                var cards = new List<int>(new[] {versionData.Card});
                TileFirmwareUpdateControl.Send(new IntListValueEventArgs(cards));
            }
            else
            {
                // Event id 0 and a fixed message, so the log does not say which specifier failed;
                // only the preceding TraceInformation from DoUpdate names the component.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot get version data for versioned component.");
            }
        }
    }
}
