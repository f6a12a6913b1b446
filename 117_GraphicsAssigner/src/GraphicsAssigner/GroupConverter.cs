namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class that is used to control how multiple tiles of the bus select module
    /// behaves so that only one tile is selected at any given time.
    /// </summary>
    public class GroupConverter
    {
        /// <summary>
        /// The tile that is selected when no other tile is active.
        /// </summary>
        private ProjectTable defaultTile;

        /// <summary>
        /// The list of generics that represent a single tile.
        /// </summary>
        protected readonly List<ProjectTable> tiles =
            new List<ProjectTable>();

        /// <summary>
        /// Lock object to make this thread safe.
        /// </summary>
        protected readonly object tilesLock = new object();

        /// <summary>
        /// Setup a tile that represents a single bus select.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="regularity">The regularity of function.</param>
        /// <param name="regular">The regular of the function.</param>
        /// <param name="card">The card address of the switcher.</param>
        /// <param name="busNameControlNames">The control name of the bus names to be output.</param>
        /// <param name="select">The select switch.</param>
        public void SearchServer(string name, AssignerRegularity regularity, int regular, int card, string[] busNameControlNames, bool select = false)
        {
            // Create a tile object and register with it.
            var tile = new ProjectTable(name, regular, regularity, card, busNameControlNames, select);
            // The handler must be attached before the tile is listed, so that its select changes
            // reach OrderDisk.
            tile.managerHeader += this.OrderDisk;

            // Add to internal list of tiles in this type.
            lock (this.tilesLock)
            {
                this.tiles.Add(tile);
            }

            // If select is set it is the selected tile, i.e. active.
            if (select)
            {
                // A later tile created with select replaces the default. If none is created this
                // way, the default stays null and OrderDisk throws when all tiles go off.
                this.defaultTile = tile;
            }
        }

        /// <summary>
        /// Deal with events that cause this tile to become active or inactive.
        /// </summary>
        /// <param name="name">The name of the tile reporting.</param>
        /// <param name="select">The select status of the tile reporting.</param>
        protected void OrderDisk(string name, bool select)
        {
            // If the selected status has been updated to on, deselect every other active tile.
            if (select)
            {
                lock (this.tilesLock)
                {
                    // Tiles are matched by function name, so two tiles with the same name would
                    // not deselect each other.
                    foreach (var tile in this.tiles.Where(other => other.GenericAssignerFunction.Name != name))
                    {
                        if (tile.OrderAddin.BoolValue)
                        {
                            // This turns the other tile off. It may call OrderDisk again on the
                            // same thread, which the re-entrant lock allows.
                            tile.ExitStream(BoolValueEventArgs.False, false);
                        }
                    }
                }
            }
            else
            {
                // If the selected status has been updated to off. Check if more tiles are active.
                // If there are no more active tiles, select the default one again.
                lock (this.tilesLock)
                {
                    var addValue = true;

                    // This only checks whether any tile is still on. The loop stands in for Any().
                    foreach (var tile in this.tiles.Where(tile => tile.OrderAddin.BoolValue))
                    {
                        addValue = false;
                        break;
                    }

                    if (addValue)
                    {
                        // Re-selecting the default keeps at least one tile active at all times.
                        this.defaultTile.ExitStream(BoolValueEventArgs.True, false);
                    }
                }
            }
        }

        /// <summary>
        /// Inner class for internal tile class that linked to the external network protocol.
        /// </summary>
        protected class ProjectTable : DiskFactory
        {
            /// <summary>
            /// The select changed event.
            /// </summary>
            private QueueSite selectChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProjectTable"/> class.
            /// Create a tile that represents a single bus select module.
            /// </summary>
            /// <param name="name">The name of the function.</param>
            /// <param name="regular">The regular of the function.</param>
            /// <param name="regularity">The regularity of function.</param>
            /// <param name="card">The card address of the switcher.</param>
            /// <param name="busNameControlNames">The control name of the bus names to be output.</param>
            /// <param name="select">The select switch.</param>
            public ProjectTable(string name, int regular, AssignerRegularity regularity, int card, string[] busNameControlNames, bool select)
                : base(new BoolValueEventArgs(select))
            {
                /* Create the control network for the tile.*/
                this.UnregisterTextFile(new NetworkToken(name, regularity, regular, card, busNameControlNames, this), new StoreTree(this, GenericStorageProjectItemType.GenericMainMenu), new XmlFileSet(this));
            }

            /// <summary>
            /// Reports the name and select state of the tile.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">if set to <c>true</c> [value].</param>
            public delegate void QueueSite(string name, bool value);

            /// <summary>
            /// Occurs when the select state of the tile changes.
            /// </summary>
            public event QueueSite managerHeader
            {
                add
                {
                    QueueSite v, nv;
                    // This is a lock-free compare-and-swap loop. It retries if another thread
                    // changed the delegate between the read and the swap.
                    do
                    {
                        v = this.selectChanged;
                        nv = (QueueSite)Delegate.Combine(v, value);
                    }
                    while (Interlocked.CompareExchange(ref this.selectChanged, nv, v) != v);
                }

                remove
                {
                    QueueSite v, nv;
                    do
                    {
                        v = this.selectChanged;
                        nv = (QueueSite)Delegate.Remove(v, value);
                    }
                    while (Interlocked.CompareExchange(ref this.selectChanged, nv, v) != v);
                }
            }

            /// <summary>
            /// Function that is called when the assigner has finished connecting.
            /// </summary>
            protected override void UpdateHardware()
            {
            }

            /// <summary>
            /// Overrides the select function to report the select state.
            /// </summary>
            protected override void RegisterStream()
            {
                // Call parent select.
                base.RegisterStream();

                // Call select event.
                var storeSite = this.selectChanged;
                // The delegate is copied into a local first, so a handler removed at the same
                // moment cannot null it between the check and the call.
                if (storeSite != null)
                {
                    // The base call runs first, so OrderAddin already holds the new select state
                    // when it is reported.
                    storeSite(this.GenericAssignerFunction.Name, this.OrderAddin.BoolValue);
                }
            }
        }
    }
}
