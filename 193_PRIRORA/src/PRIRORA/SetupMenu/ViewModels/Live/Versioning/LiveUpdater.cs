/*
 * Wires the live console's software and firmware version displays and update triggers into the
 * assigner, then turns user update requests into sends on those triggers.
 * ConfigureAssignerControls builds a map from each control to a network function id and assigns
 * every pair by id. Version-data list controls read from the shared live version cache, while
 * update controls are also kept in properties. DoUpdate maps a specifier to a component and sends
 * on the matching update control; tile and IO updates first read version data to build an
 * integer-list payload. ConfigureAssignerControls must run before DoUpdate, which uses most of
 * these properties without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SetupMenu.ViewModels.Live;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using VersionData = PRIRORA.NetworkTypes.VersionData;
using ControlQueueDriveConverter = global::ViewModel.LiveVersionDataCache;
using VersionDataListAssignerControl = global::ViewModel.VersionDataListAssignerControl;

namespace PRIRORA.SetupMenu.ViewModels.Live.Versioning
{
    /// <summary>
    /// Live-console updater that supplies its own version cache and its own set of assigned
    /// controls, and handles update requests for VersionedComponent values.
    /// </summary>
    public class LiveUpdater : ConsoleUpdater
    {
        /// <summary>
        /// The base receives a new live version cache; the LiveVersionDataCache property later
        /// casts VersionDataCache back to this type, so the two must stay in step.
        /// </summary>
        public LiveUpdater() 
            : base(new ControlQueueDriveConverter())
        {}

        /// <summary>
        /// Update-trigger properties are set inside ConfigureAssignerControls, at the same moment
        /// their control is added to the assignment map, so DoUpdate can later send on them; until
        /// then they are null.
        /// </summary>
        private DoUpdateAssignerControl ControlSoftwareUpdateControl { get; set; }
        private DoUpdateAssignerControl MainDsp020CardFirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl BackupDsp020CardFirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl MainDspBrooklynSoftwareUpdateControl { get; set; }
        private DoUpdateAssignerControl BackupDspBrooklynSoftwareUpdateControl { get; set; }
        /// <summary>
        /// The four external 051 card triggers share one function name and differ only by index and
        /// by the pair of numbers in their function id.
        /// </summary>
        private DoUpdateAssignerControl External051Card1FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card2FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card3FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card4FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl Internal051Card1FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl Internal051Card2FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External151Card1FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External151Card2FirmwareUpdateControl { get; set; }
        /// <summary>
        /// The IO trigger serves every IO device; UpdateIODevice tells devices apart through the
        /// payload rather than through separate controls.
        /// </summary>
        private DoUpdateAssignerControl IOUpdateControl { get; set; }
        private DoUpdateAssignerControl SyncCardFirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl TileFirmwareUpdateControl { get; set; }

        /// <summary>
        /// One static trace source at Information level, shared by all instances, logs each update
        /// request and each failed version-data lookup.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveUpdater", SourceLevels.Information);

        /// <summary>
        /// Gives the base cache as the live cache type, which exposes AllowUpdateOfRemoteComponents
        /// and is handed to every version-data list control.
        /// </summary>
        private ControlQueueDriveConverter LiveVersionDataCache
        {
            get
            {
                var result = VersionDataCache as ControlQueueDriveConverter;
                // Asserts that the cast worked; callers use the result without checking it again.
                PriroraAssert.Assert (result != null);
                return result;
            }
        }

        /// <summary>
        /// Reports VersionedComponent as the component enum; DoUpdate reads components back as the
        /// same type.
        /// </summary>
        public override Type VersionedComponentType => typeof(VersionedComponent);

        /// <summary>
        /// Builds every control, pairs it with its function id and assigns each pair, so all update
        /// properties except the backup ones are set when this returns.
        /// </summary>
        protected override void ConfigureAssignerControls ()
        {
            // Each entry pairs a control with a function id. Version-data controls use a name
            // matching their function id, except the 151 cards, whose control names carry a card
            // number that their function ids lack. Update entries assign the property inside the
            // key expression, so the stored control and the assigned control are the same object.
            // Ids without extra arguments take the builder's defaults, control software uses
            // location Here, and sync card and tile entries use ControlSurface. Main DSP software
            // and the sync card core have a version-data control but no update control.
            Dictionary<AssignableControl, NetworkFunctionId> controlDictionary = new Dictionary<AssignableControl, NetworkFunctionId>
            {
                {
                    new VersionDataListAssignerControl (VersionedComponent.ControlSoftware,
                        "ControlSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("ControlSoftwareVersionData", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.Here)
                },
                {
                    ControlSoftwareUpdateControl = BuildDoUpdateControl ("ControlSoftwareUpdate"),
                    BuildNetworkFunctionId ("ControlSoftwareUpdate", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.Here)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.MainDspSoftware,
                        "MainDspSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("MainDspSoftwareVersionData", AssignerRegularity.PerConsole)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.MainDsp020CardFirmware,
                        "MainDsp020CardVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("MainDsp020CardVersionData", AssignerRegularity.PerConsole)
                },
                {
                    MainDsp020CardFirmwareUpdateControl = BuildDoUpdateControl ("MainDsp020CardFirmwareUpdate"),
                    BuildNetworkFunctionId ("MainDsp020CardFirmwareUpdate", AssignerRegularity.PerConsole)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.MainDspBrooklynSoftware,
                        "MainDspBrooklynSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("MainDspBrooklynSoftwareVersionData", AssignerRegularity.PerConsole)
                },
                {
                    MainDspBrooklynSoftwareUpdateControl = BuildDoUpdateControl ("MainDspBrooklynSoftwareExport"),
                    BuildNetworkFunctionId ("MainDspBrooklynSoftwareExport", AssignerRegularity.PerConsole)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External051Card1Firmware,
                        "External051CardVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("External051CardVersionData", AssignerRegularity.PerBlacklightCard, 1, 1)
                },
                {
                    External051Card1FirmwareUpdateControl =
                        BuildDoUpdateControl ("External051CardFirmwareUpdate"),
                    BuildNetworkFunctionId ("External051CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, 1, 1)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External051Card2Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 1),
                    BuildNetworkFunctionId ("External051CardVersionData", AssignerRegularity.PerBlacklightCard, 1, 2)
                },
                {
                    External051Card2FirmwareUpdateControl =
                        BuildDoUpdateControl ("External051CardFirmwareUpdate", 1),
                    BuildNetworkFunctionId ("External051CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, 1, 2)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External051Card3Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 2),
                    BuildNetworkFunctionId ("External051CardVersionData", AssignerRegularity.PerBlacklightCard, 2, 1)
                },
                {
                    External051Card3FirmwareUpdateControl =
                        BuildDoUpdateControl ("External051CardFirmwareUpdate", 2),
                    BuildNetworkFunctionId ("External051CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, 2, 1)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External051Card4Firmware,
                        "External051CardVersionData", LiveVersionDataCache, 3),
                    BuildNetworkFunctionId ("External051CardVersionData", AssignerRegularity.PerBlacklightCard, 2, 2)
                },
                {
                    External051Card4FirmwareUpdateControl =
                        BuildDoUpdateControl ("External051CardFirmwareUpdate", 3),
                    BuildNetworkFunctionId ("External051CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, 2, 2)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.Internal051Card1Firmware,
                        "Internal051CardFirmwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("Internal051CardFirmwareVersionData", AssignerRegularity.PerConsole)
                },
                {
                    Internal051Card1FirmwareUpdateControl =
                        BuildDoUpdateControl ("Internal051CardFirmwareUpdate"),
                    BuildNetworkFunctionId ("Internal051CardFirmwareUpdate", AssignerRegularity.PerConsole)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.Internal051Card2Firmware,
                        "Internal051CardFirmwareVersionData", LiveVersionDataCache, 1),
                    BuildNetworkFunctionId ("Internal051CardFirmwareVersionData", AssignerRegularity.PerConsole, 0, 1)
                },
                {
                    Internal051Card2FirmwareUpdateControl =
                        BuildDoUpdateControl ("Internal051CardFirmwareUpdate", 1),
                    BuildNetworkFunctionId ("Internal051CardFirmwareUpdate", AssignerRegularity.PerConsole, 0, 1)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External151Card1Firmware,
                        "External151Card1VersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("External151CardVersionData", AssignerRegularity.PerBlacklightCard,
                        AssignerRegularityHelper.ToRegular (AssignerRegularity.PerBlacklightCard, 0))
                },
                {
                    External151Card1FirmwareUpdateControl =
                        BuildDoUpdateControl ("External151Card1FirmwareUpdate"),
                    BuildNetworkFunctionId ("External151CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, 0))
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.External151Card2Firmware,
                        "External151Card2VersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("External151CardVersionData", AssignerRegularity.PerBlacklightCard, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, 1))
                },
                {
                    External151Card2FirmwareUpdateControl =
                        BuildDoUpdateControl ("External151Card2FirmwareUpdate"),
                    BuildNetworkFunctionId ("External151CardFirmwareUpdate", AssignerRegularity.PerBlacklightCard, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, 1))
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.SyncCardFirmware,
                        "SyncCardFirmwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("SyncCardFirmwareVersionData", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface)
                },
                {
                    SyncCardFirmwareUpdateControl = BuildDoUpdateControl ("SyncCardFirmwareUpdate"),
                    BuildNetworkFunctionId ("SyncCardFirmwareUpdate", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.SyncCardCoreFirmware,
                        "SyncCardCoreFirmwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("SyncCardCoreFirmwareVersionData", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface)
                },
                {
                    new VersionDataListAssignerControl (VersionedComponent.TileFirmware,
                        "TileFirmwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("TileFirmwareVersionData", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface)
                },
                {
                    TileFirmwareUpdateControl = BuildDoUpdateControl ("TileFirmwareUpdate"),
                    BuildNetworkFunctionId ("TileFirmwareUpdate", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface)
                },
                {
                    IOUpdateControl = BuildDoUpdateControl ("IODoUpdate", 0, OnIOUpdateInputValidityChanged),
                    BuildNetworkFunctionId ("IODoUpdate", AssignerRegularity.PerConsole)
                }
            };

            // Backup DSP controls are only created and assigned when redundant DSP is supported.
            // Without it the backup update control properties stay null, and DoUpdate sends nothing
            // for them.
            if (Options.Options.SupportsRedundantDsp)
            {
                controlDictionary.Add (
                    new VersionDataListAssignerControl (VersionedComponent.BackupDspSoftware,
                        "BackupDspSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("BackupDspSoftwareVersionData", AssignerRegularity.PerConsole));

                controlDictionary.Add (
                    new VersionDataListAssignerControl (VersionedComponent.BackupDspBrooklynSoftware,
                        "BackupDspBrooklynSoftwareVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("BackupDspBrooklynSoftwareVersionData", AssignerRegularity.PerConsole));

                controlDictionary.Add (
                    BackupDspBrooklynSoftwareUpdateControl =
                        BuildDoUpdateControl ("BackupDspBrooklynSoftwareExport"),
                    BuildNetworkFunctionId ("BackupDspBrooklynSoftwareExport", AssignerRegularity.PerConsole));

                controlDictionary.Add (
                    new VersionDataListAssignerControl (VersionedComponent.BackupDsp020CardFirmware,
                        "BackupDsp020CardVersionData", LiveVersionDataCache),
                    BuildNetworkFunctionId ("BackupDsp020CardVersionData", AssignerRegularity.PerConsole));

                controlDictionary.Add (
                    BackupDsp020CardFirmwareUpdateControl =
                        BuildDoUpdateControl ("BackupDsp020CardFirmwareUpdate"),
                    BuildNetworkFunctionId ("BackupDsp020CardFirmwareUpdate", AssignerRegularity.PerConsole));
            }

            // Assignment waits until the map is complete, so backup entries are assigned together
            // with the rest; each control is assigned by its own Id.
            foreach (var pair in controlDictionary)
            {
                Assigner.TheAssigner.AssignById (pair.Key.Id, pair.Value);
            }
        }

        /// <summary>
        /// Runs when the IO trigger's input validity changes. Remote component updates are allowed
        /// only while validity is InputValid; any other value turns them off.
        /// </summary>
        private void OnIOUpdateInputValidityChanged (object sender, EventArgs e)
        {
            var control = sender as DoUpdateAssignerControl;
            PriroraAssert.Assert (control != null);
            // The check keeps a sender that is not a DoUpdateAssignerControl from causing a null
            // dereference after the assert.
            if (control != null)
            {
                LiveVersionDataCache.AllowUpdateOfRemoteComponents = control.InputValidity ==
                                                                     InputValidity.InputValid;
            }
        }

        /// <summary>
        /// Entry point for a user update request: resolves the component, traces the request, then
        /// sends on the matching trigger or hands off to a helper that needs version data.
        /// </summary>
        public override void DoUpdate (VersionedComponentSpecifier specifier)
        {
            // Only the component kind is taken from the specifier here; the helpers below use the
            // full specifier to find card, connector and chain details.
            var component = VersionDataTable.GetComponent<VersionedComponent> (specifier);

            traceSource.TraceInformation ($"User requested update of component {component}");
            // Components with no case here, such as the main and backup DSP software, the sync core
            // and any other value, are only traced and nothing is sent.
            switch (component)
            {
                case VersionedComponent.ControlSoftware:
                    // Control software is the only trigger sent a boolean, always false; the other
                    // direct triggers are sent an empty ValueEventArgs.
                    ControlSoftwareUpdateControl.Send (BoolValueEventArgs.GetBoolValueEventArgs (false));
                    break;
                case VersionedComponent.MainDsp020CardFirmware:
                    MainDsp020CardFirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.MainDspBrooklynSoftware:
                    MainDspBrooklynSoftwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.BackupDsp020CardFirmware:
                    BackupDsp020CardFirmwareUpdateControl?.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.BackupDspBrooklynSoftware:
                    BackupDspBrooklynSoftwareUpdateControl?.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External051Card1Firmware:
                    External051Card1FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External051Card2Firmware:
                    External051Card2FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External051Card3Firmware:
                    External051Card3FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External051Card4Firmware:
                    External051Card4FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                // InternalA and InternalB go through UpdateIODevice with the card flag set, and
                // RemoteIO goes through it with the flag cleared, so all three share the IO
                // trigger.
                case VersionedComponent.InternalA:
                case VersionedComponent.InternalB:
                    UpdateIODevice (specifier, true);
                    break;
                case VersionedComponent.RemoteIO:
                    UpdateIODevice (specifier, false);
                    break;
                case VersionedComponent.SyncCardFirmware:
                    SyncCardFirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.TileFirmware:
                    // Tile updates need the card number from version data, so they go through a
                    // helper instead of a direct send.
                    UpdateTileFirmware (specifier);
                    break;
                case VersionedComponent.Internal051Card1Firmware:
                    Internal051Card1FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.Internal051Card2Firmware:
                    Internal051Card2FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External151Card1Firmware:
                    External151Card1FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
                case VersionedComponent.External151Card2Firmware:
                    External151Card2FirmwareUpdateControl.Send (new ValueEventArgs ());
                    break;
            }
        }

        /// <summary>
        /// Looks up version data for the specifier and sends the tile trigger a one-element list
        /// holding that entry's card, so only that card is updated. For card 3 the payload is [3].
        /// </summary>
        private void UpdateTileFirmware (VersionedComponentSpecifier specifier)
        {
            VersionData versionData;
            // When the lookup fails, an error is traced and nothing is sent.
            if (VersionDataTable.TryGetVersionData (specifier, out versionData))
            {
                var cards = new List<int> { versionData.Card };
                TileFirmwareUpdateControl.Send (new IntListValueEventArgs (cards));
            }
            else
            {
                traceSource.TraceEvent (TraceEventType.Error, 0, "Cannot get version data for versioned component.");
            }
        }

        /// <summary>
        /// Looks up version data for the specifier and sends the shared IO trigger a four-value
        /// list that identifies the device and says whether it is a card.
        /// </summary>
        private void UpdateIODevice (VersionedComponentSpecifier specifier, bool isCard)
        {
            VersionData versionData;
            if (VersionDataTable.TryGetVersionData (specifier, out versionData))
            {
                // The list order is the payload layout: connector, daisy-chain index, card, then 1
                // for a card and 0 otherwise. For connector 2, chain index 0, card 5 and isCard
                // true the payload is [2, 0, 5, 1]. Reordering the entries changes what is sent.
                var updateArgs = new List<int> {
                        versionData.Connector,
                        versionData.DaisyChainIndex,
                        versionData.Card,
                        isCard ? 1 : 0
                    };
                // Whether the request takes effect can also depend on the remote-update switch
                // that the IO trigger's validity handler sets on the cache.
                IOUpdateControl.Send (new IntListValueEventArgs (updateArgs));
            }
            else
            {
                // When the lookup fails, an error is traced and the IO trigger is not sent
                // anything.
                traceSource.TraceEvent (TraceEventType.Error, 0, "Cannot get version data for versioned component.");
            }
        }
    }
}
