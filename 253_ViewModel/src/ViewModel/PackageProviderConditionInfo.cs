/*
 * Keeps an "Event Select" menu of TriggerEvent items built from event labels supplied by a
 * PartitionSerializerConditionInfo. JoinIcon must be called so that the labels start arriving.
 * Each label update clears the cached branch and raises linePosition, so the next read of
 * EventSelectBranch rebuilds it from the current labels.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class PackageProviderConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Label source. The constructor subscribes to its change event.
        /// </summary>
        private readonly PartitionSerializerConditionInfo queryDisposed;

        /// <summary>
        /// Cached branch. It is null until built, and null again after each label update.
        /// </summary>
        private MenuListNode childValues;

        private readonly object nextHandler = new object();

        public PackageProviderConditionInfo()
        {
            queryDisposed = new PartitionSerializerConditionInfo();
            queryDisposed.outputDisposed += ReduceAssembly;
        }

        public MenuListNode EventSelectBranch
        {
            // If there are no labels yet, SaveConfig leaves the branch null, so this returns null
            // and retries on every read.
            get
            {
                lock (nextHandler)
                {
                    if (childValues == null)
                    {
                        SaveConfig();
                    }
                    return childValues;
                }
            }
        }

        /// <summary>
        /// This runs from the label update and clears the cache under nextHandler, so it waits for
        /// a build in the getter. Subscribers are told to read the branch again.
        /// </summary>
        private void ReduceAssembly(object activeManager, EventArgs wrapperSet)
        {
            lock (nextHandler)
            {
                childValues = null;
            }
            // Raised after the lock is released, so handlers run without holding nextHandler.
            PrintDrive();
        }

        /// <summary>
        /// LoadCondition throws on a second call, so this may run only once per instance.
        /// </summary>
        public void JoinIcon()
        {
            queryDisposed.LoadCondition();
        }

        /// <summary>
        /// Not locked itself, so a direct call can race the getter.
        /// </summary>
        public void SaveConfig()
        {
            Dictionary<int, string> d = queryDisposed.AllLabels;

            // With no labels, the branch is left as it was.
            if ((d != null) && (d.Count > 0))
            {
                if (childValues == null)
                {
                    childValues = UnregisterRegistry("Event Select");
                }

                foreach (KeyValuePair<int, string> i in d)
                {
                    bool n = false;

                    // An existing item with this regular only has its name updated, so no
                    // duplicate is added.
                    SoftKeyFunctionMenuItem o = MenuListExtensions.FindMenuItemWithRegular(childValues, i.Key);

                    if (o != null)
                    {
                        o.DisplayName = i.Value;
                        n = true;
                    }

                    if (!n)
                    {
                        childValues.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(i.Value, "TriggerEvent",
                                                                                                  AssignerRegularity.
                                                                                                          EventDestination,
                                                                                                  i.Key, 0,
                                                                                                  AssignerFunctionLocation.
                                                                                                          RecentCalls,
                                                                                                  false, i.Value)));
                    }
                }

                // The result replaces childValues, so later reads get the form produced by
                // FragmentNodeItems with a size of 12.
                childValues = MenuListExtensions.FragmentNodeItems(childValues, 12);
            }
        }

        public event EventHandler linePosition;

        private void PrintDrive()
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot make the call fail.
            EventHandler d = linePosition;
            if (d != null)
            {
                d(this, EventArgs.Empty);
            }
        }
    }
}
