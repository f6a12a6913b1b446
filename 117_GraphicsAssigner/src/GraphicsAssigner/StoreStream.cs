namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class that is used to control how multiple tiles of the bus select module
    /// behaves so that only one tile is selected at any given time.
    /// </summary>
    public class StoreStream : Singleton<StoreStream>
    {
        /// <summary>
        /// Control that holds the focus fader path.
        /// </summary>
        private readonly AutoEventAssignerControl focusFaderPathControl;

        /// <summary>
        /// The selected bus select tile.
        /// This is used to manage the selected tiles.
        /// </summary>
        private ImageEditor activeTile;

        /// <summary>
        /// Dictionary to hold the created bus select modules.
        /// Key is the regularity and regular of the given module.
        /// Value is the bus select module.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, ImageEditor> tiles = new Dictionary<Tuple<AssignerRegularity, int>, ImageEditor>();

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreStream"/> class.
        /// A class that tells the bus select modules which one is selected.
        /// </summary>
        public StoreStream()
        {
            this.focusFaderPathControl = new AutoEventAssignerControl("FaderPathBlockCtrl", AssignerRegularity.GraphicsAssigner, 0, 0);
            this.focusFaderPathControl.DisplayChanged += this.OnPathChanged;
            this.focusFaderPathControl.PrepareChanged += this.OnPathPrepareChanged;
            // This binds to the global "FocusFaderPath" function. Path changes then arrive through
            // OnPathChanged.
            Assigner.TheAssigner.AssignByName(this.focusFaderPathControl, "FocusFaderPath", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Root);
        }

        /// <summary>
        /// The trace source for this function.
        /// </summary>
        private static readonly SeverityTraceSource source = new SeverityTraceSource("FaderPathBlock");

        /// <summary>
        /// Called when the control that holds the focus fader path becomes active.
        /// Outputs the path of the selected bus select module again.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PrepareEventArgs"/> instance containing the event data.</param>
        private void OnPathPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (this.activeTile != null)
            {
                // This re-asserts the local selection on reconnect. With no active tile, the
                // function's current value is kept.
                this.focusFaderPathControl.Send(new RegularityRegularValueEventArgs(this.activeTile.Regularity, this.activeTile.Regular));
            }
        }

        /// <summary>
        /// Called when the control that holds the focus fader path changes value.
        /// Selects the tile for the new path and deselects the previous one.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="value">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
        private void OnPathChanged(object sender, ValueEventArgs value)
        {
            var line = value as RegularityRegularValueEventArgs;
            if (line == null)
            {
                return;
            }

            // Indeterminate means no focus, so the active tile is deselected and forgotten.
            if (line.Regularity == AssignerRegularity.Indeterminate)
            {
                if (this.activeTile != null)
                {
                    this.activeTile.ListDialog = false;
                    this.activeTile = null;
                }
            }
            else
            {
                // Passing select as true creates the tile if needed and marks it selected, even
                // for a path not yet seen.
                ImageEditor tile = this.CloseDomain(line.Regularity, line.Regular, true);
                if (this.activeTile != tile)
                {
                    if (this.activeTile != null)
                        this.activeTile.ListDialog = false;
                    this.activeTile = tile;
                }
            }
        }

        /// <summary>
        /// Process the selection from the given bus select module.
        /// </summary>
        /// <param name="busSelectFunction">The bus select module</param>
        /// <param name="select">The switch from the bus select function</param>
        /// <returns>Returns a value the represents the state of the given select switch.</returns>
        private bool EnableLine(ImageEditor busSelectFunction, bool select)
        {
            if (select)
            {
                if (this.activeTile != busSelectFunction)
                {
                    if (this.activeTile != null)
                        this.activeTile.ListDialog = false;
                    this.activeTile = busSelectFunction;
                }

                // This is sent even when the tile was already active. The function drops the
                // duplicate.
                this.focusFaderPathControl.Send(new RegularityRegularValueEventArgs(busSelectFunction.Regularity, busSelectFunction.Regular));
            }
            else
            {
                // Deselecting sends "no path", and the reply through OnPathChanged clears
                // activeTile.
                this.focusFaderPathControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.Indeterminate, 0));
            }

            // The return is always true, whatever select is.
            return true;
        }

        /// <summary>
        /// Get the bus select module for the given regularity and regular.
        /// </summary>
        /// <param name="regularity">The regularity of the function.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="select">The select switch value.</param>
        /// <returns>The bus select module for the given regularity and regular.</returns>
        public ImageEditor CloseDomain(AssignerRegularity regularity, int regular, bool select = false)
        {
            // A Tuple is used as the key because it compares by value, so equal regularity and
            // regular find the same tile.
            var key = new Tuple<AssignerRegularity, int>(regularity, regular);

            if (!this.tiles.ContainsKey(key))
            {
                // Every tile is built with the same name and card 0. Only regular and regularity
                // tell them apart.
                var tile = new ImageEditor("FocusFaderPath()", regular, regularity, 0, select);
                tile.messageMap += this.EnableLine;
                this.tiles.Add(key, tile);
            }

            if (select)
            {
                // Select only ever turns a tile on here. Turning it off is left to the callers.
                this.tiles[key].ListDialog = true;
            }

            return this.tiles[key];
        }
    }
}
