namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The master count.
    /// </summary>
    public class ReferenceOptionsRegistryTree :
    Singleton<ReferenceOptionsRegistryTree>
    {
        /// <summary>
        /// The id.
        /// </summary>
        private readonly AutoEventAssignerControl pathBlockControl;

        /// <summary>
        /// The curr homing count.
        /// </summary>
        private CommandStreamRegistryTree selectedMaster;

        /// <summary>
        /// The cache.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, CommandStreamRegistryTree> cache =
            new Dictionary<Tuple<AssignerRegularity, int>, CommandStreamRegistryTree>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceOptionsRegistryTree"/> class.
        /// </summary>
        public ReferenceOptionsRegistryTree()
        {
            // This control reports and restores which master fader path is selected.
            this.pathBlockControl = new AutoEventAssignerControl("MasterFaderPathBlockCtrl", AssignerRegularity.Func, 0, 0);

            this.pathBlockControl.DisplayChanged += this.HandleDisplayChanged;
            this.pathBlockControl.PrepareChanged += this.HandlePrepareChanged;

            // Hooking the events before assigning means a display or prepare raised during
            // assignment is not missed.
            Assigner.TheAssigner.AssignByName(this.pathBlockControl, "MasterFaderPath", AssignerRegularity.Control, 0, 0);
        }

        /// <summary>
        /// The _trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPathBlock");

        /// <summary>
        /// The handle.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void HandlePrepareChanged(object sender, PrepareEventArgs e)
        {
            // On prepare, re-announce the current selection so the control shows it; with nothing
            // selected nothing is sent.
            if (this.selectedMaster != null)
            {
                this.pathBlockControl.Send(
                    new RegularityRegularValueEventArgs(
                        this.selectedMaster.Regularity,
                        this.selectedMaster.Regular));
            }
        }

        /// <summary>
        /// The handle.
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

            // A None regularity means no path is selected: clear the flag on the old selection and
            // forget it.
            if (e.Regularity == AssignerRegularity.None)
            {
                if (this.selectedMaster != null)
                {
                    this.selectedMaster.nodeHeaderAndchildUrl = false;
                    this.selectedMaster = null;
                }
            }
            else
            {
                // Passing persistent true both creates the entry if absent and sets its flag, so
                // the new selection is marked before the old one is unmarked.
                CommandStreamRegistryTree newSelectedMaster = this.RebuildBookmarkAndTestStream(e.Regularity, e.Regular, true);

                // Only the previous selection is cleared; reselecting the same path leaves its
                // flag set.
                if (this.selectedMaster != newSelectedMaster)
                {
                    if (this.selectedMaster != null)
                    {
                        this.selectedMaster.nodeHeaderAndchildUrl = false;
                    }

                    this.selectedMaster = newSelectedMaster;
                }
            }
        }

        /// <summary>
        /// The close options.
        /// </summary>
        /// <param name="matrix">
        /// The matrix.
        /// </param>
        /// <param name="on">
        /// The on.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool HandleSelectedChanged(CommandStreamRegistryTree matrix, bool on)
        {
            // Deselection (on false) is ignored here; only a new selection changes state.
            if (on)
            {
                if (this.selectedMaster != matrix)
                {
                    if (this.selectedMaster != null)
                    {
                        this.selectedMaster.nodeHeaderAndchildUrl = false;
                    }

                    this.selectedMaster = matrix;
                }

                // Sent even when the matrix was already selected, so the control always echoes the
                // latest choice.
                this.pathBlockControl.Send(
                    new RegularityRegularValueEventArgs(matrix.Regularity, matrix.Regular));
            }

            // Always reports the change as handled.
            return true;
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
        /// <param name="persistent">
        /// The persistent.
        /// </param>
        /// <returns>
        /// The <see cref="CommandStreamRegistryTree"/>.
        /// </returns>
        public CommandStreamRegistryTree RebuildBookmarkAndTestStream(
            AssignerRegularity regularity, 
            int regular, 
            bool persistent = false)
        {
            var key = new Tuple<AssignerRegularity, int>(regularity, regular);

            // Entries are created lazily and never removed, so one key always maps to the same
            // instance and reference comparisons on selectedMaster hold.
            if (!this.cache.ContainsKey(key))
            {
                var value = new CommandStreamRegistryTree(
                     "MasterFaderPath()", 
                     regular, 
                     regularity, 
                     0, 
                     persistent);
                // Subscribed once at creation, so each cached path reports selection back here
                // exactly once.
                value.previousSyncObject += this.HandleSelectedChanged;
                this.cache.Add(key, value);
            }

            // A non-persistent lookup never clears an existing flag; it only avoids setting one.
            if (persistent)
            {
                this.cache[key].nodeHeaderAndchildUrl = true;
            }

            return this.cache[key];
        }
    }
}
