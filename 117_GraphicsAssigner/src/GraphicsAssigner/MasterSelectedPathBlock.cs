namespace PRIRORA.GraphicsAssignerLib
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

    using PRIRORA.UIConfig;

    /// <summary>
    /// The tile master source.
    /// </summary>
    public class MasterSelectedPathBlock
    {
        /// <summary>
        /// The id.
        /// </summary>
        private readonly AutoEventAssignerControl pathBlockControl;

        /// <summary>
        /// The tile master sources master.
        /// </summary>
        private PathSelectFunction selectedMaster;

        /// <summary>
        /// The tile selected sources controls.
        /// </summary>
        private readonly List<AutoEventAssignerControl> selectedSourceControls =
            new List<AutoEventAssignerControl>();

        /// <summary>
        /// The cache.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, PathSelectFunction> cache =
            new Dictionary<RegularAndRegularity, PathSelectFunction>();

        /// <summary>
        /// The tile switch control.
        /// </summary>
        private readonly AutoEventAssignerControl switchControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterSelectedPathBlock"/> class.
        /// </summary>
        private MasterSelectedPathBlock()
        {
            // Every regular of every listed regularity is created up front, so GetIsSelectedFunction
            // only fails for keys outside these ranges.
            foreach (AssignerRegularity groupType in PathRegularityConfig.AllLayerablePathRegularities)
            {
                foreach (int group in AssignerRegularityHelper.AllRegulars(groupType))
                {
                    this.cache[new RegularAndRegularity(groupType, group)] = 
                        this.CreateSelectedFunction(groupType, group);
                }
            }

            // Reports and restores which master selected path is active.
            this.pathBlockControl = new AutoEventAssignerControl(
                "MasterSelectedPathBlockCtrl", 
                AssignerRegularity.PerConsole, 
                0, 
                0);

            this.pathBlockControl.DisplayChanged += this.HandleDisplayChanged;
            this.pathBlockControl.PrepareChanged += this.HandlePrepareChanged;

            Assigner.TheAssigner.AssignByName(
                this.pathBlockControl, 
                "MasterSelectedPath", 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                AssignerFunctionLocation.FrontPanel);

            TileConfig[] tileConfigs = ConsoleHardwareConfigStore.GetTileConfigs();

            // One forwarding control per channel tile; switchControl ends up holding only the last
            // one, while the list keeps all of them.
            foreach (TileConfig tileConfig in tileConfigs.Where(IsChannelTile))
            {
                this.switchControl = new AutoEventAssignerControl(
                    "PathSelectScreenSelectCtrl", 
                    AssignerRegularity.PerAutomatic, 
                    0, 
                    0);
                this.selectedSourceControls.Add(this.switchControl);

                // Each control is bound to its own tile through tileConfig.Regular as the selector
                // regular.
                Assigner.TheAssigner.AssignByName(
                    this.switchControl, 
                    "PathSelectToScreenSelect", 
                    AssignerRegularity.PerBay, 
                    tileConfig.Regular, 
                    0);
            }
        }

        /// <summary>
        /// The _trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("MasterSelectedPathBlock");

        /// <summary>
        /// The tile master selected source.
        /// </summary>
        private static readonly MasterSelectedPathBlock instance = 
            new MasterSelectedPathBlock();

        /// <summary>
        /// The computer boot handle.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void HandlePrepareChanged(object sender, PrepareEventArgs e)
        {
            // On prepare, re-send the current selection; nothing is sent when none is selected.
            if (this.selectedMaster != null)
            {
                this.pathBlockControl.Send(
                    new RegularityRegularValueEventArgs(
                        this.selectedMaster.Regularity,
                        this.selectedMaster.Regular));
            }
        }

        /// <summary>
        /// The new master selected source handle.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void HandleDisplayChanged(object sender, ValueEventArgs args)
        {
            var e = args as RegularityRegularValueEventArgs;

            if (e == null)
            {
                return;
            }

            // None means no selection: clear the flag on the current master and drop it.
            if (e.Regularity == AssignerRegularity.NotSet)
            {
                if (this.selectedMaster != null)
                {
                    this.selectedMaster.Selected = false;
                    this.selectedMaster = null;
                }
            }
            else
            {
                // May return null when the pair is not in the cache (logged by GetIsSelectedFunction);
                // there is then nothing to select.
                PathSelectFunction newSelectedMaster = this.GetIsSelectedFunction(e.Regularity, e.Regular);
                if (newSelectedMaster == null)
                {
                    return;
                }

                // Flag set before the old master is cleared, so a reselected master ends with the
                // flag still true.
                newSelectedMaster.Selected = true;

                if (this.selectedMaster != newSelectedMaster)
                {
                    if (this.selectedMaster != null)
                    {
                        this.selectedMaster.Selected = false;
                    }

                    this.selectedMaster = newSelectedMaster;
                }
            }
        }

        /// <summary>
        /// The selected master.
        /// </summary>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular.
        /// </param>
        /// <returns>
        /// The <see cref="PathSelectFunction"/>.
        /// </returns>
        public PathSelectFunction GetIsSelectedFunction(AssignerRegularity regularity, int regular)
        {
            // Stays null when the lookup fails; callers receive null after the error is logged.
            PathSelectFunction selectedMaster;

            if (!this.cache.TryGetValue(new RegularAndRegularity(regularity, regular), out selectedMaster))
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "No Selected Function exists for {0} {1}.",
                    regularity,
                    regular);
            }

            return selectedMaster;
        }

        /// <summary>
        /// The create master selected function.
        /// </summary>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular.
        /// </param>
        /// <returns>
        /// The <see cref="PathSelectFunction"/>.
        /// </returns>
        private PathSelectFunction CreateSelectedFunction(AssignerRegularity regularity, int regular)
        {
            // Built with persistent false; the flag is set only once the master is actually
            // selected.
            var value = new PathSelectFunction(
                    "IsMasterSelectedPath", 
                    regularity, 
                    regular, 
                    0,
                    this,
                    false);
            return value;
        }

        /// <summary>
        /// The close selected master source.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="selected">
        /// The selected.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool function_OnSelect(PathSelectFunction source, bool selected)
        {
            // Selecting always re-sends the source's identity; deselecting only acts when the
            // source is the current selection.
            if (selected)
            {
                if (this.selectedMaster != source)
                {
                    // Switch first and clear the old flag after, so selectedMaster never refers to
                    // an unflagged path mid-change.
                    PathSelectFunction tmp = this.selectedMaster;

                    this.selectedMaster = source;

                    if (tmp != null)
                    {
                        tmp.Selected = false;
                    }
                }

                this.pathBlockControl.Send(
                    new RegularityRegularValueEventArgs(source.Regularity, source.Regular));
            }
            else if (this.selectedMaster == source)
            {
                // Deselecting the current master broadcasts None; deselecting any other source
                // changes nothing.
                this.selectedMaster = null;

                this.pathBlockControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0));
            }

            // Always reports the change as handled.
            return true;
        }

        /// <summary>
        /// The handle.
        /// </summary>
        /// <param name="tileSwitchValueEventArgs">
        /// The tile switch value event args.
        /// </param>
        public void PathSelectedTileId(TileSwitchValueEventArgs tileSwitchValueEventArgs)
        {
            // Fans the tile switch value out to every channel tile control; with no channel tiles
            // this does nothing.
            foreach (AutoEventAssignerControl selectedSourceControl in
                                     this.selectedSourceControls)
            {
                selectedSourceControl.Send(tileSwitchValueEventArgs);
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        /// <returns>
        /// The <see cref="MasterSelectedPathBlock"/>.
        /// </returns>
        public static MasterSelectedPathBlock GetBlock()
        {
            return instance;
        }

        /// <summary>
        /// The channels.
        /// </summary>
        /// <param name="tileConfig">
        /// The tile config.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsChannelTile(TileConfig tileConfig)
        {
            return tileConfig.TileType.IsChannelTileType();
        }
    }
}
