/*
 * Builds a menu branch titled "Event Select" from the key/label dictionary of an owned
 * ToolbarSetToolboxSite and caches it. EventSelectBranch builds the branch on first read, under a
 * lock. When that site raises firstUserData, the cache is cleared and parentQuery is raised so
 * listeners can read a freshly built branch.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal class EmulatorTreeToolboxSite : DeviceTableToolboxSite
	{
        /// <summary>
        /// Supplies the labels through AllLabels, and its firstUserData event clears the cache.
        /// </summary>
        private readonly ToolbarSetToolboxSite addressHeader;
        /// <summary>
        /// Cached branch; null means the next EventSelectBranch read rebuilds it.
        /// </summary>
        private MenuListNode lockPosition;
        /// <summary>
        /// Lock object that the getter and NavigateStub share when they touch lockPosition.
        /// </summary>
        private readonly object namesSet = new object();

        public EmulatorTreeToolboxSite()
        {
            addressHeader = new ToolbarSetToolboxSite();
            addressHeader.firstUserData += NavigateStub;
        }

        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (namesSet)
                {
                    // If AllLabels is null or empty, ShowConnection leaves this null, so the
                    // getter returns null and tries again on the next read.
                    if (lockPosition == null)
                    {
                        ShowConnection();
                    }
                    return lockPosition;
                }
            }
        }

        private void NavigateStub(object queryHeader, EventArgs currentKeywords)
        {
            lock (namesSet)
            {
                lockPosition = null;
            }
            // Listeners are notified only after the cache is cleared, so reading the branch from a
            // handler rebuilds it from the current labels.
            FreeNetwork();
        }

        public void FindContext()
        {
            addressHeader.FreeCondition();
        }

        public void ShowConnection()
        {
            //Event Select
            Dictionary<int, string> regulars = addressHeader.AllLabels;
            if (regulars != null && regulars.Count > 0)
            {
                // The branch is created once and then reused; later calls only rename or add items
                // and never remove items whose key has left the dictionary.
                if (lockPosition == null)
                {
                    lockPosition = ToggleDomain("Event Select");
                }

                //add/update current 
                foreach (KeyValuePair<int, string> item in regulars)
                {
                    bool found = false;
                    // Items are matched by dictionary key, so if key 3 changes from "A" to "B",
                    // the existing item is renamed and no new one is added.
                    SoftKeyFunctionMenuItem existingMatch = lockPosition.FindMenuItemWithRegular(item.Key);
                    if (existingMatch != null)
                    {
                        existingMatch.DisplayName = item.Value;
                        found = true;
                    }
                    if (!found)
                    {
                        lockPosition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                item.Value,
                                "TriggerEvent",
                                AssignerRegularity.PressHoldAction,
                                item.Key,
                                0,
                                AssignerFunctionLocation.Context,
                                false,
                                item.Value)));
                    }
                }
                // The returned node replaces the cached branch, so later lookups and additions
                // work on the result.
                lockPosition = lockPosition.FragmentNodeItems(new List<int>(), 12);
            }
        }

        public event EventHandler parentQuery;
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        private void FreeNetwork() => parentQuery?.Invoke(this, EventArgs.Empty);
    }
}
