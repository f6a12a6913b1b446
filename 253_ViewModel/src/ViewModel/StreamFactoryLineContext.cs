using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes; //AssignerRegularity
using PRIRORA.NetworkTypes.MiscAssignerArgs; //SoftKeyFunctionMenuItem
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using UIFramework = PRIRORA.UIFramework;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// This is a bit weird in its current incarnation - we start with an empty menu, and then build the labels lazily as needed.
    /// </summary>
    class StreamFactoryLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Owns the label source and rebuilds when it reports new labels.
        /// </summary>
        private readonly WindowEditorLineContext urlHandle;
        private UIFramework.MenuListNode syncObjectDisposed;
        // Synchronise access to the single menu.  Lots of threads may want to get it,
        // and we only want one to perform the initialization.  Subsequent readers can
        // just read the data.
        private readonly object valuesList = new object();

        public StreamFactoryLineContext()
        {
            urlHandle = new WindowEditorLineContext();
            urlHandle.rootLog += GeneratePane;
        }

        /// <summary>
        /// Lazily builds the menu under the lock; it stays null while no labels exist, so each call
        /// retries until labels arrive.
        /// </summary>
        public UIFramework.MenuListNode EventSelectBranch
        {
            get
            {
                lock(valuesList)
                {
                    if (syncObjectDisposed == null)
                    {
                        PublishPackage();
                    }

                    return syncObjectDisposed;
                }
            }
        }

        private void GeneratePane(object captionID, EventArgs firstAddress)
        {
            // Drops the cached menu so the next read rebuilds it from the fresh labels, then tells
            // listeners.
            lock(valuesList)
            {
                syncObjectDisposed = null;
            }
            CheckDisk();
        }

        public void EditSelection()
        {
            urlHandle.SortStore();
        }

        /// <summary>
        /// With no labels the menu is left as it was, which may be null.
        /// </summary>
        public void PublishPackage()
        {
            Dictionary<int, string> labels = urlHandle.AllLabels;

            if ((labels != null) && (labels.Count > 0))
            {
                if (syncObjectDisposed == null)
                {
                    syncObjectDisposed = RegisterTextFile("Event Select");
                }


                // add the new ones 
                foreach (KeyValuePair<int, string> label in labels)
                {
                    bool found = false;

                    // Matches existing items by regular, which is the event routing id, so renamed
                    // events update in place instead of duplicating.
                    MiscAssignerArgs.SoftKeyFunctionMenuItem existingMenu = syncObjectDisposed.FindMenuItemWithRegular(label.Key);

                    if (existingMenu != null)
                    {
                        existingMenu.DisplayName = label.Value;
                        found = true;
                    }

                    // nope, add it
                    if (!found)
                    {
                        syncObjectDisposed.AddChild(new UIFramework.FunctionMenuListNode(
                                new MiscAssignerArgs.SoftKeyFunctionMenuItem(label.Value, "TriggerEvent", 
                                    AssignerRegularity.ManualMacro, label.Key, 0, AssignerFunctionLocation.EventEditor, false, label.Value)));
                    }
                }

                // Replaces the root with the fragmented form, passing 12 and an empty list; later
                // calls search that returned node.
                syncObjectDisposed = syncObjectDisposed.FragmentNodeItems(new List<int>(), 12);
            }
        }

        public event EventHandler parentUri;
        private void CheckDisk()
        {
            EventHandler handler = parentUri;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
