using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ViewModel
{
    /// <summary>
    /// Class that manages the Event Manager Event Select submenu for a console.
    /// </summary>
    internal class DiskStreamPartitionOptions : FileAttributePartitionOptions
    {
        private readonly ControlServicePartitionOptions eventLabels;
        private MenuListNode eventSelectMenu;
        private readonly object syncLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskStreamPartitionOptions()
        {
            eventLabels = new ControlServicePartitionOptions();
            // Every label update clears the cached menu and notifies listeners, so the next read
            // of EventSelectBranch rebuilds it.
            eventLabels.optionsCache += new EventHandler(OnAllLabelsChanged);
        }

        /// <summary>
        /// An instance of the Event Manager Event Select menu (from codebase).
        /// </summary>
        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (syncLock)
                {
                    if (eventSelectMenu == null)
                    {
                        // If no labels have arrived yet, FormatSymbol leaves the menu null, so
                        // this property returns null until labels are received.
                        FormatSymbol();
                    }

                    return eventSelectMenu;
                }    
            }
        }

        private void OnAllLabelsChanged(object sender, EventArgs e)
        {
            // Dropping the cached node means the next rebuild starts from an empty Event Select
            // menu.
            lock (syncLock)
            {
                eventSelectMenu = null;
            }
            // Inform others via event
            OnEventSelectChanged();
        }

        /// <summary>
        /// Build the assigner controls that supply the event labels.
        /// </summary>
        public void CheckWindow()
        {
            eventLabels.RebuildPath();
        }

        /// <summary>
        /// Builds the Event Manager Event Select submenu for a console.
        /// </summary>
        public void FormatSymbol()
        {
            Dictionary<int, string> allLabels = eventLabels.AllLabels;
            // With no labels, nothing is built and eventSelectMenu keeps its current value.
            if (allLabels != null && allLabels.Count > 0)
            {
                if (eventSelectMenu == null)
                {
                    eventSelectMenu = DisposeAssembly("Event Select");
                }

                // Ensure all new records are included
                foreach (var kvp in allLabels)
                {
                    bool found = false;
                    // Events are matched by routing id, so an existing key is renamed in place
                    // rather than added a second time.
                    var foundChild = eventSelectMenu.FindMenuItemWithRegular(kvp.Key);
                    if (foundChild != null)
                    {
                        foundChild.DisplayName = kvp.Value;
                        found = true;
                    }

                    if (!found)
                    {
                        // This is a new event - needs to be added.
                        eventSelectMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(kvp.Value, "TriggerEvent", AssignerRegularity.EventArray, kvp.Key, StoreLocation: kvp.Value)));
                    }
                }

                // Replaces the menu with its paged form, using 12 as the page size argument.
                eventSelectMenu = eventSelectMenu.FragmentNodeItems(new List<int>(), 12);
            }
        }

        #region Events
        /// <summary>
        /// Event raised whenever the Event Select menu has to be rebuilt.
        /// </summary>
        public event EventHandler timerDisposed;

        /// <summary>
        /// Sends event notification to the CollectionChanged event handlers.
        /// </summary>
        private void OnEventSelectChanged()
        {
            EventHandler collectionChangedEvent = this.timerDisposed;
            if (collectionChangedEvent != null)
                collectionChangedEvent(this, EventArgs.Empty);
        }
        #endregion //Events
    }
}
