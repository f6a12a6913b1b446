/*
 * Binds a DatabaseTree item to the shared OptionsSerializer for its item type and fixes at
 * construction how it registers and whether it forwards values. The first flag registers through
 * CloseResource (PackageTree), the second through ProcessSolution (legacy-load-only), and neither
 * through CheckContext. EditRegistry forwards only for the default form, and ReduceDevice reloads
 * ReduceDialog with Loading raised.
 */
#region

using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace PRIRORA.GenericFunctionLib {
    public class ControlStream : DatabaseTree {
        readonly OptionsSerializer queryDisposed;
        readonly bool captionHandle;
        readonly bool parentTimer;

        public ControlStream
            (ComponentContext queryID,
             GenericStorageProjectItemType activeFont) :
                 this(queryID, activeFont, false, false) {
        }

        protected ControlStream
            (ComponentContext queryID,
             GenericStorageProjectItemType activeFont,
             bool sessionCache,
             bool uriHandle) :
                 base(queryID) {
            this.captionHandle = sessionCache;
            this.parentTimer = uriHandle;

            queryDisposed = ConditionStream.Instance.SplitView(activeFont);
            // When both flags are set, the first one wins, so ProcessSolution runs only when the
            // first flag is false.
            if (captionHandle) {
                queryDisposed.CloseResource(this);
            } else if (uriHandle) {
                queryDisposed.ProcessSolution(this);
            } else {
                queryDisposed.CheckContext(this);
            }
        }

        public override void EditRegistry(ValueEventArgs queryID) {
            // Legacy-load-only items throw here, while items built with the first flag return
            // without forwarding anything.
            if (parentTimer) {
                throw new InvalidOperationException(
                    "Calling StoreEvent on " +
                    "a legacy load only item is not allowed.");
            }

            if (!captionHandle) {
                queryDisposed.CopyPlugin(ReduceDialog, queryID);
            }
        }

        public void ReduceDevice(ValueEventArgs queryID) {
            // The reload is skipped when the value already equals CurrentUngroupedValue, and
            // Loading stays true only for the duration of LoadPage.
            if (!ReduceDialog.CurrentUngroupedValue.Equals(queryID)) {
                Loading = true;
                ReduceDialog.LoadPage(queryID, false);
                Loading = false;
            }
        }
    }

    public class PackageTree : ControlStream {
        public PackageTree
            (ComponentContext queryID,
             GenericStorageProjectItemType activeFont) :
                 base(queryID, activeFont, true, false) {
        }
    }
}
