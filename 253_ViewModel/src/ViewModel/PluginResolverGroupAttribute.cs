/*
 * Exposes an "Event Select" menu built from the event names gathered by a
 * FormResolverGroupAttribute. LoadDomain registers the resolver's control. Each label change drops
 * the cached branch and raises captionPosition, and the next read of EventSelectBranch rebuilds
 * the branch under syncRoot from AllLabels.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class PluginResolverGroupAttribute : PageInvokerGroupAttribute
    {
        private readonly FormResolverGroupAttribute resolver;

        private MenuListNode eventSelectNode;

        private readonly object syncRoot = new object();

        public PluginResolverGroupAttribute()
            : base()
        {
            resolver = new FormResolverGroupAttribute();
            // Subscribing in the constructor means label changes reach this object from the first
            // PublishGroup onward.
            resolver.propStoreLength += OnLabelsChanged;
        }

        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (syncRoot)
                {
                    // With no labels, SelectDialog leaves the node null, so the getter returns
                    // null and tries again on every read until labels arrive.
                    if (null == eventSelectNode)
                    {
                        SelectDialog();
                    }

                    return eventSelectNode;
                }
            }
        }

        private void OnLabelsChanged(object sender, EventArgs args)
        {
            // This reset is done inside syncRoot.
            lock (syncRoot)
            {
                eventSelectNode = null;
            }
            // Raised outside the lock, so handlers that read EventSelectBranch do not run while
            // syncRoot is held.
            OnEventSelectBranchChanged();
        }


        public void LoadDomain()
        {
            resolver.PublishGroup();
        }


        /// <summary>
        /// Fills eventSelectNode in place. A label whose routing id matches an existing item's
        /// regular renames that item. Otherwise a TriggerEvent item on EventGroup is added, with
        /// the routing id as its regular and the name as both caption and settings caption.
        /// </summary>
        public void SelectDialog()
        {
            Dictionary<int, string> all = resolver.AllLabels;
            if (null != all && all.Count > 0)
            {
                if (null == eventSelectNode)
                {
                    eventSelectNode = ExtractAction("Event Select");
                }

                foreach (KeyValuePair<int, string> pair in all)
                {
                    bool present = false;

                    SoftKeyFunctionMenuItem item = MenuListExtensions.FindMenuItemWithRegular(eventSelectNode, pair.Key);
                    if (null != item)
                    {
                        item.DisplayName = pair.Value;
                        present = true;
                    }

                    if (!present)
                    {
                        eventSelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pair.Value,
                            "TriggerEvent", AssignerRegularity.EventGroup, pair.Key, 0,
                            AssignerFunctionLocation.Nav1Ch4Slots5To8, false, pair.Value)));
                    }
                }


                // The cached node becomes whatever FragmentNodeItems returns for a size of 12, and
                // that result is what EventSelectBranch hands out.
                eventSelectNode = MenuListExtensions.FragmentNodeItems(eventSelectNode, 12);
            }
        }


        public event EventHandler captionPosition;

        private void OnEventSelectBranchChanged()
        {
            EventHandler eventHandler = captionPosition;
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
