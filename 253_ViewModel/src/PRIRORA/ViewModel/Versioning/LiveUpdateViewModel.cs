/*
 * Connects version-information panes and update-trigger controls for a range of software and card
 * firmware components to session network functions, then turns a per-row update request into a
 * send on the matching trigger. ConnectToVersionServers builds every pane and control, pairs each
 * with a function id, and assigns them through the assigner singleton; the update controls are
 * also kept in properties so DoUpdate can reach them later. DoUpdate reads the component shown at
 * a table row and either sends an empty value event or a list of that row's specifiers. The IO
 * update control's input validity drives whether the cache allows updates of remote components.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using ViewModel;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Update view model that works against a LiveVersionDataCache and reaches its network
    /// functions through the assigner.
    /// </summary>
    public class LiveUpdateViewModel : UpdateViewModel
    {
        /// <summary>
        /// The base class receives a fresh LiveVersionDataCache; the LiveVersionDataCache property
        /// below reads it back through the base VersionDataCache.
        /// </summary>
        public LiveUpdateViewModel() : base(new LiveVersionDataCache())
        {
        }

        /// <summary>
        /// Like the other update-control properties, this is only set inside the dictionary
        /// initializer in ConnectToVersionServers, so DoUpdate depends on that method having run
        /// first.
        /// </summary>
        private DoUpdateAssignerControl ControlSoftwareUpdateControl { get; set; }
        private DoUpdateAssignerControl Dsp020CardFirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card1FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card2FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card3FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl External051Card4FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl Internal051Card1FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl Internal051Card2FirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl IOUpdateControl { get; set; }
        private DoUpdateAssignerControl SyncCardFirmwareUpdateControl { get; set; }
        private DoUpdateAssignerControl TileFirmwareUpdateControl { get; set; }

        /// <summary>
        /// Typed view of the base cache, needed to construct the panes and to set
        /// AllowUpdateOfRemoteComponents.
        /// </summary>
        private LiveVersionDataCache LiveVersionDataCache
        {
            // The as cast yields null instead of throwing if the base cache is of a different
            // type.
            get { return VersionDataCache as LiveVersionDataCache; }
        }

        /// <summary>
        /// Assigns every version pane and update control to its network function; this is also the
        /// only place the update-control properties are filled.
        /// </summary>
        protected override void ConnectToVersionServers()
        {
            // Entries come in pairs of a version-data pane and its update control, each keyed by
            // the same function name and session position. External cards use positions 0 to 3,
            // while internal card 1 takes the default 0 and card 2 takes 1. Tile functions are
            // Local and all others keep the Private default. DspSoftware has a pane but no update
            // control, which matches the no-op case in DoUpdate, and the IO update control has no
            // pane of its own.
            var resourcesToAssigners = new Dictionary<AssignableControl, NetworkFunctionId>
                                           {
                                               {
                                                   new TreeNodeSitePaneSite(
                                                   VersionedComponent.ControlSoftware, 
                                                   "ControlSoftwareVersionData", this.LiveVersionDataCache),
                                                   CreateFunctionId("ControlSoftwareVersionData")
                                               },
                                               {
                                                   ControlSoftwareUpdateControl =CreateDoUpdateControl(
                                                   "ControlSoftwareUpdate"),
                                                   CreateFunctionId("ControlSoftwareUpdate")
                                               },
 

                                                {
                                                   new TreeNodeSitePaneSite(
                                                   VersionedComponent.DspSoftware, 
                                                   "DspSoftwareVersionData", this.LiveVersionDataCache),
                                                   CreateFunctionId("DspSoftwareVersionData")
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.Dsp020CardFirmware, "Dsp020CardVersionData",
                                                       this.LiveVersionDataCache),
                                                   CreateFunctionId("Dsp020CardVersionData")
                                               },

                                               {
                                                   Dsp020CardFirmwareUpdateControl = CreateDoUpdateControl("Dsp020CardFirmwareUpdate"),
                                                   CreateFunctionId("Dsp020CardFirmwareUpdate")
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.External051Card1Firmware, "External051CardVersionData",
                                                       this.LiveVersionDataCache, 0),
                                                   CreateFunctionId("External051CardVersionData", 0)
                                               },

                                               {
                                                   External051Card1FirmwareUpdateControl = CreateDoUpdateControl("External051CardFirmwareUpdate", 0),
                                                   CreateFunctionId("External051CardFirmwareUpdate", 0)
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.External051Card2Firmware, "External051CardVersionData",
                                                       this.LiveVersionDataCache, 1),
                                                   CreateFunctionId("External051CardVersionData", 1)
                                               },

                                               {
                                                   External051Card2FirmwareUpdateControl = CreateDoUpdateControl("External051CardFirmwareUpdate", 1),
                                                   CreateFunctionId("External051CardFirmwareUpdate", 1)
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.External051Card3Firmware, "External051CardVersionData",
                                                       this.LiveVersionDataCache, 2),
                                                   CreateFunctionId("External051CardVersionData", 2)
                                               },

                                               {
                                                   External051Card3FirmwareUpdateControl = CreateDoUpdateControl("External051CardFirmwareUpdate", 2),
                                                   CreateFunctionId("External051CardFirmwareUpdate", 2)
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.External051Card4Firmware, "External051CardVersionData",
                                                       this.LiveVersionDataCache, 3),
                                                   CreateFunctionId("External051CardVersionData", 3)
                                               },

                                               {
                                                   External051Card4FirmwareUpdateControl = CreateDoUpdateControl("External051CardFirmwareUpdate", 3),
                                                   CreateFunctionId("External051CardFirmwareUpdate", 3)
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.Internal051Card1Firmware, "Internal051CardFirmwareVersionData",
                                                       this.LiveVersionDataCache),
                                                   CreateFunctionId("Internal051CardFirmwareVersionData")
                                               },

                                               {
                                                   Internal051Card1FirmwareUpdateControl = CreateDoUpdateControl("Internal051CardFirmwareUpdate"),
                                                   CreateFunctionId("Internal051CardFirmwareUpdate")
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.Internal051Card2Firmware, "Internal051CardFirmwareVersionData",
                                                       this.LiveVersionDataCache, 1),
                                                   CreateFunctionId("Internal051CardFirmwareVersionData", 1)
                                               },

                                               {
                                                   Internal051Card2FirmwareUpdateControl = CreateDoUpdateControl("Internal051CardFirmwareUpdate", 1),
                                                   CreateFunctionId("Internal051CardFirmwareUpdate", 1)
                                               },

                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.SyncCardFirmware, "SyncCardFirmwareVersionData",
                                                       this.LiveVersionDataCache),
                                                   CreateFunctionId("SyncCardFirmwareVersionData")
                                               },

                                               {
                                                   SyncCardFirmwareUpdateControl = CreateDoUpdateControl("SyncCardFirmwareUpdate"),
                                                   CreateFunctionId("SyncCardFirmwareUpdate")
                                               },


                                               {
                                                   new TreeNodeSitePaneSite(VersionedComponent.TileFirmware, "TileFirmwareVersionData",
                                                       this.LiveVersionDataCache),
                                                   CreateFunctionId("TileFirmwareVersionData", 0, AssignerFunctionLocation.Local)
                                               },

                                               {
                                                   TileFirmwareUpdateControl = CreateDoUpdateControl("TileFirmwareUpdate"),
                                                   CreateFunctionId("TileFirmwareUpdate", 0, AssignerFunctionLocation.Local)
                                               },

                                               {
                                                   IOUpdateControl = CreateDoUpdateControl("IODoUpdate", 0, OnIOUpdateInputValidityChanged),
                                                   CreateFunctionId("IODoUpdate")
                                               },

                                           };

            // Each control is matched to its function by the control's Id, not by the control
            // object itself.
            foreach (KeyValuePair<AssignableControl, NetworkFunctionId> resourceToAssigner in resourcesToAssigners)
            {
                // The function's Location is passed again as a separate argument, so a Local tile
                // function is assigned locally while all others are Private.
                Assigner.TheAssigner.AssignById(resourceToAssigner.Key.Id, AssignerControlLocation.Config,
                                                resourceToAssigner.Value, resourceToAssigner.Value.Location);
            }
        }

        /// <summary>
        /// Builds an update trigger bound to a function name, a session position and this view
        /// model. The optional handler is attached before the control is returned, so it is already
        /// subscribed when the control is assigned later in ConnectToVersionServers.
        /// </summary>
        private DoUpdateAssignerControl CreateDoUpdateControl(string doUpdateName, int sessionPosition = 0,
                                                       EventHandler eventHandler = null)
        {
            var doUpdateAssignerControl = new DoUpdateAssignerControl(doUpdateName, sessionPosition, this);
            // Only the IO update control is created with a handler; the others leave it null and
            // get no subscription.
            if (eventHandler != null)
            {
                doUpdateAssignerControl.InputValidityChanged += eventHandler;
            }

            return doUpdateAssignerControl;
        }

        /// <summary>
        /// Keeps the cache's permission for remote-component updates in step with the IO update
        /// control's input validity.
        /// </summary>
        private void OnIOUpdateInputValidityChanged(object sender, EventArgs args)
        {
            // The handler is subscribed only on IOUpdateControl, so the sender is always that
            // control.
            var doUpdateIcon = sender as DoUpdateAssignerControl;

            // Only an input validity of Valid allows remote updates; any other value switches the
            // permission off.
            LiveVersionDataCache.AllowUpdateOfRemoteComponents =
                doUpdateIcon.InputValidity == InputValidity.Valid;
        }

        /// <summary>
        /// Builds a session-scoped function id from a name and session position, with Private as
        /// the default location. For example, ("External051CardFirmwareUpdate", 2) yields
        /// FunctionId(name, Session, 0, 2) wrapped with Private.
        /// </summary>
        private static NetworkFunctionId CreateFunctionId(string name, int sessionPosition = 0,
                                                            AssignerFunctionLocation location =
                                                                AssignerFunctionLocation.Private)
        {
            // The third FunctionId argument is fixed at 0 for every function created here; only
            // the session position varies.
            return new NetworkFunctionId(
                new FunctionId(name, AssignerRegularity.Session, 0, sessionPosition), location);
        }

        /// <summary>
        /// Starts the update for the component on the given row by sending on that component's
        /// update control.
        /// </summary>
        public override void DoUpdate(int rowIndex)
        {
            // The generic cast is needed for GetComponentAtRow; the specifier lookups below use
            // the base VersionDataTable directly.
            var dataTable = VersionDataTable as VersionDataTable<VersionedComponent>;

            // A request made while an update is already running is ignored, so only one update
            // runs at a time.
            if (UpdateIsInProgress)
            {
                return;
            }

            // Components with no case here fall through silently, just like the explicit no-op
            // cases.
            switch (dataTable.GetComponentAtRow(rowIndex))
            {
                case VersionedComponent.ControlSoftware:
                    // The trigger carries no payload: which card is updated comes from the session
                    // position the control was created with.
                    ControlSoftwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.Dsp020CardFirmware:
                    Dsp020CardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.External051Card1Firmware:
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
                // All three IO-type components share the single IO update control and are told
                // apart only by the row specifiers that SendIOUpdate sends.
                case VersionedComponent.InternalA:
                case VersionedComponent.InternalB:
                case VersionedComponent.RemoteIO:
                    // These components take the row index, rather than a bare send, because their
                    // payload depends on the row.
                    SendIOUpdate(rowIndex);
                    break;
                case VersionedComponent.SyncCardFirmware:
                    SyncCardFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.TileFirmware:
                    // Tile rows carry an electrode specifier, so this send also needs the row
                    // index.
                    SendTileFirmwareUpdate(rowIndex);
                    break;
                case VersionedComponent.Internal051Card1Firmware:
                    Internal051Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                case VersionedComponent.Internal051Card2Firmware:
                    Internal051Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;
                // These components have no update control, so the request does nothing.
                case VersionedComponent.WindowsEmbedded:
                case VersionedComponent.DspSoftware:
                    break;
            }
        }

        /// <summary>
        /// Sends a tile firmware update for the single electrode on the row. For specifiers slot 3,
        /// unit 1, electrode 7, the list sent is [7]; slot and unit are read but not used.
        /// </summary>
        private void SendTileFirmwareUpdate(int rowIndex)
        {
            int slot, unit, electrode;
            // The out parameters are filled from the row; only the electrode is used in this
            // method.
            VersionDataTable.GetSpecifiersAtRow(rowIndex, out slot, out unit, out electrode);

            var electrodes = new List<int> { electrode };

            // The payload is always a list with one entry, even though the event type accepts a
            // list of electrodes.
            TileFirmwareUpdateControl.Send(new IntListValueEventArgs(electrodes));

        }

        /// <summary>
        /// Sends an IO update that identifies the target by all three row specifiers. For slot 3,
        /// unit 1, electrode 7, the list sent is [3, 1, 7].
        /// </summary>
        private void SendIOUpdate(int rowIndex)
        {
            int slot, unit, electrode;
            VersionDataTable.GetSpecifiersAtRow(rowIndex, out slot, out unit, out electrode);

            // The receiver reads these values by position, so the order slot, unit, electrode must
            // be kept.
            var specifiers = new List<int> { slot, unit, electrode };

            // This send goes through the same control whose input validity sets
            // AllowUpdateOfRemoteComponents in the cache.
            IOUpdateControl.Send(new IntListValueEventArgs(specifiers));
        }

    }
}
