/*
 * Keeps an "Event Select" menu tree in step with the labels of a ComponentTokenMemoryResolver that
 * it owns. When that resolver raises generatorCache, the cached tree is dropped and currentNode is
 * raised. The next EventSelectBranch read then calls Quote under syncLock, which rebuilds the tree
 * from AllLabels. DisconnectTextFile starts label delivery; it may run only once, because
 * CopyResource throws on a second call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class AspectTreeMemoryResolver : MenuItemAttributeMemoryResolver
    {
        private readonly ComponentTokenMemoryResolver eventLabels;

        private MenuListNode eventSelectBranch = null;

        private readonly object syncLock = new object();

        public AspectTreeMemoryResolver()
        {
            eventLabels = new ComponentTokenMemoryResolver();
            eventLabels.generatorCache += OnLabelsChanged;
        }


        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (syncLock)
                {
                    // While there are no labels, Quote leaves the field null, so this getter
                    // returns null and tries again on every read.
                    if (eventSelectBranch == null)
                        Quote();

                    return eventSelectBranch;
                }
            }
        }

        /// <summary>
        /// Clears the cached tree so the next EventSelectBranch read rebuilds it; this write
        /// happens under syncLock.
        /// </summary>
        private void OnLabelsChanged(object sender, EventArgs e)
        {
            lock (syncLock)
            {
                eventSelectBranch = null;
            }
            // Raised after the lock is released, so currentNode handlers never run while syncLock
            // is held.
            OnEventSelectBranchChanged();
        }


        public void DisconnectTextFile()
        {
            eventLabels.CopyResource();
        }


        public void Quote()
        {
            Dictionary<int, string> events = eventLabels.AllLabels;

            if (events != null && events.Count > 0)
            {
                if (eventSelectBranch == null)
                    eventSelectBranch = DisposeBitmap("Event Select");

                foreach (KeyValuePair<int, string> kvp in events)
                {
                    bool found = false;
                    // A child that already carries this key as its regular index only has its
                    // label updated. Otherwise a new Regular64 console item is added with the key
                    // as its index. For example, key 7 with label "Intro" adds an item named
                    // "Intro" with index 7.
                    var existing = eventSelectBranch.FindMenuItemWithRegular(kvp.Key);

                    if (existing != null)
                    {
                        existing.DisplayName = kvp.Value;
                        found = true;
                    }

                    if (!found)
                        eventSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(kvp.Value, "TriggerEvent", AssignerRegularity.Regular64, kvp.Key, 0, AssignerFunctionLocation.Console, false, kvp.Value)));
                }

                // The field is replaced by what FragmentNodeItems(12) returns, so later reads see
                // that node rather than the one filled above.
                eventSelectBranch = eventSelectBranch.FragmentNodeItems(12);
            }
        }

        public event EventHandler currentNode;

        private void OnEventSelectBranchChanged()
        {
            EventHandler h = currentNode;
            if (h != null)
                h(this, EventArgs.Empty);
        }
    }
}
