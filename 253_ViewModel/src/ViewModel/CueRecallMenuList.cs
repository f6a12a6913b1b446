/*
 * Builds and caches an "Event Select" menu branch with one trigger item per label held by a
 * DockingPaneTreeActivityService. SetupMenu asks the tracker to load its activity. When the
 * tracker raises logCount, the cached branch is discarded and MenuChanged fires. The next read of
 * EventSelectBranch then rebuilds the branch under syncRoot from the tracker's current labels.
 * While the tracker holds no labels, the branch reads as null.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Holds menu items for the event select menu. Notifies interested objects (through event) when the menu items are refreshed.
    /// </summary>
    internal class CueRecallMenuList : PathSettingsDatabaseEditor
    {
        private readonly DockingPaneTreeActivityService labelTracker;
        /// <summary>
        /// Cached branch. It is null until labels exist, and it is reset to null on each label
        /// change.
        /// </summary>
        private MenuListNode eventSelectNode;
        private readonly object syncRoot = new object();

        public MenuListNode EventSelectBranch
        {
            get
            {
                // CloseMenu takes no lock of its own; here it runs inside syncRoot, so concurrent
                // readers see a single rebuild. The getter can still return null when CloseMenu
                // finds no labels.
                lock (syncRoot)
                {
                    if (eventSelectNode == null)
                    {
                        CloseMenu();
                    }
                    return eventSelectNode;
                }
            }
        }

        // Constructor.
        public CueRecallMenuList()
        {
            labelTracker = new DockingPaneTreeActivityService();
            labelTracker.logCount += OnLabelsChanged;
        }

        /// <summary>
        /// Only invalidates the cache. The rebuild waits for the next EventSelectBranch read, which
        /// MenuChanged listeners are expected to make.
        /// </summary>
        private void OnLabelsChanged(object sender, EventArgs e)
        {
            // This runs on the label tracker's callback and clears the field under syncRoot.
            lock (syncRoot)
            {
                eventSelectNode = null;
            }
            OnMenuItemsRefreshed();
        }

        public void SetupMenu()
        {
            labelTracker.LoadActivity();
        }

        public void CloseMenu()
        {
            // A null or empty mapping leaves eventSelectNode unchanged, which is null after an
            // invalidation.
            Dictionary<int, string> eventInfoMapping = labelTracker.AllLabels;
            if (eventInfoMapping != null && eventInfoMapping.Count > 0)
            {
                // If the node is already built, it is updated in place: items are matched by label
                // id and renamed or appended. Items whose ids are no longer in the mapping stay.
                // At the end, the node is replaced by the FragmentNodeItems result.
                if (eventSelectNode == null)
                {
                    eventSelectNode = IncreaseAssembly("Event Select");
                }

                foreach (KeyValuePair<int, string> pair in eventInfoMapping)
                {
                    bool bWasFound = false;

                    // The label id is the item's regular. A match is renamed; no match gets a new
                    // TriggerEvent item with PerEvent regularity and the id as its regular.
                    var softKeyFunctionMenuItem = eventSelectNode.FindMenuItemWithRegular(pair.Key);
                    if (softKeyFunctionMenuItem != null)
                    {
                        softKeyFunctionMenuItem.DisplayName = pair.Value;
                        bWasFound = true;
                    }

                    if (!bWasFound)
                    {
                        var childItem = new SoftKeyFunctionMenuItem(pair.Value, "TriggerEvent", AssignerRegularity.PerEvent,
                                                                    pair.Key, 0, AssignerFunctionLocation.AudioServer, false,
                                                                    pair.Value, null, null);
                        eventSelectNode.AddChild(new FunctionMenuListNode(childItem));
                    }
                }

                // Regularise numbering:
                eventSelectNode = eventSelectNode.FragmentNodeItems(new List<int>(), 12);
            }
        }

        public event EventHandler MenuChanged;

        /// <summary>
        /// Same delegate-copy pattern as elsewhere, so a concurrent unsubscribe cannot cause a null
        /// invocation.
        /// </summary>
        private void OnMenuItemsRefreshed()
        {
            EventHandler handler = MenuChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
