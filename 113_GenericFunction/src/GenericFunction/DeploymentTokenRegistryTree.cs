using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Base for one console control function. It holds four values: the initial value, the
    /// ungrouped value, the display value and the grouped value. All four start as the same initial
    /// value.
    /// </summary>
    public abstract class DeploymentTokenRegistryTree
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericFunction", true);
        private readonly ValueEventArgs initialValue;

        /// <summary>
        /// Prepare the function with its front-end, storage and grouping.
        /// </summary>
        /// <param name="assignerFunction"></param>
        /// <param name="storage"></param>
        /// <param name="grouping"></param>
        public void PrintFunction(PathInfoRegistryTree assignerFunction, ActionSettingsRegistryTree storage, IconQueueRegistryTree grouping)
        {
            GenericAssignerFunction = assignerFunction;
            GenericStorage = storage;
            GenericGrouping = grouping;

            TeltanexListRegistryTree.ConnectWindow(this);

            // Pushes the constructor-time values to the front end, so the displays show something
            // before any update arrives. Storage and grouping must be set first, because later
            // updates go through them.
            GenericAssignerFunction.RemoveVectorAndTestStream(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        private PathInfoRegistryTree assignerFunction;

        /// <summary>
        /// The parent of this function.
        /// </summary>
        public PathInfoRegistryTree GenericAssignerFunction
        {
            get { return assignerFunction; }
            private set { assignerFunction = value; }
        }

        private ActionSettingsRegistryTree storage;

        /// <summary>
        /// Storage's instance.
        /// </summary>
        public ActionSettingsRegistryTree GenericStorage
        {
            get { return storage; }
            private set { storage = value; }
        }

        private IconQueueRegistryTree grouping;

        /// <summary>
        /// The grouping of this component.</summary>
        public IconQueueRegistryTree GenericGrouping
        {
            get { return grouping; }
            private set { grouping = value; }
        }

        private ValueEventArgs ungroupedValue;

        /// <summary>
        /// The component's bare value, before we group it.
        /// </summary>
        internal ValueEventArgs CurrentUngroupedValue
        {
            get { return ungroupedValue; }
            private set { ungroupedValue = value; }
        }

        private ValueEventArgs displayValue;

        /// <summary>
        /// The component's bare DisplayVal.
        /// </summary>
        internal ValueEventArgs CurrentDisplayValue
        {
            get { return displayValue; }
            private set { displayValue = value; }
        }

        private ValueEventArgs currentValue;

        /// <summary>
        /// The component's CurrentValue.
        /// </summary>
        protected internal ValueEventArgs CurrentValue
        {
            get { return currentValue; }
            private set { currentValue = value; }
        }

        /// <summary>
        /// Whether it's touched.
        /// </summary>
        public bool BuildMethod
        {
            // This cast throws if the front end passed in is not an AssignerFunction.
            get { return ((AssignerFunction)GenericAssignerFunction).Touched; }
        }

        /// <summary>
        /// The initial value.
        /// </summary>
        public ValueEventArgs GenerateSolution => initialValue;

        public virtual bool NavigateTeltanex => false;

        protected abstract void UpdateHardware();

        /// <summary>
        /// The three current values start out as the same instance as initialValue.
        /// UnregisterDeployment compares by reference against that instance, so while nothing has
        /// been deployed it does nothing.
        /// </summary>
        protected DeploymentTokenRegistryTree(ValueEventArgs initialValue)
        {
            this.initialValue = initialValue;
            CurrentDisplayValue = initialValue;
            CurrentValue = CurrentDisplayValue;
            CurrentUngroupedValue = CurrentDisplayValue;
        }

        /// <summary>
        /// Use this to process an update in a function.
        /// </summary>
        /// <param name="rawValue"></param>
        public bool ReduceVector(ValueEventArgs rawValue)
        {
            ValueEventArgs rawInputVal;

            // A locked result drops the update: nothing reaches grouping or storage, and the
            // caller gets false.
            if (SortResource(rawValue, out rawInputVal))
            {
                ProcessForm(rawInputVal);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tell the Function about an update.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="force"></param>
        public void ProcessForm(ValueEventArgs value, bool force = false)
        {
            // ignore attempted adjusts if this thread is the source of them
            if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId && !force)
                return;

            bool requestUrl;
            // Other functions handed back by grouping get the same value and force flag first,
            // before this one deploys its own value.
            var loadView = GenericGrouping.DisposeTemplate(out requestUrl);
            if (loadView != null)
            {
                foreach (var iter in loadView)
                {
                    iter.ProcessForm(value, force);
                }
            }

            if (requestUrl)
            {
                // A null result means grouping is locked out. The move is traced and then dropped
                // without touching the current values.
                var lockRequestArgs = GenericGrouping.ProcessNetwork(value, true);
                if (lockRequestArgs != null)
                {
                    DeployStore(lockRequestArgs, true);
                }
                else
                {
                    var ev = trace;
                    ev.TraceEvent(TraceEventType.Information, 0, "{0}: Ignoring move due to lockout", this);
                }
            }
        }

        /// <summary>
        /// Tell Store about a new arg, and process certain children.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="notifyStorage"></param>
        internal void DeployStore(ValueEventArgs value, bool notifyStorage = false)
        {
            // The value is restricted first, then grouping is told, then storage, then ViewToolbox
            // runs. Subclasses that restrict values therefore never pass an out-of-range value to
            // grouping or storage.
            CurrentUngroupedValue = NavigateMemory(value);
            GenericGrouping.QuoteDisk(CurrentUngroupedValue);
            if (notifyStorage)
            {
                GenericStorage.ShowMenuItem(CurrentUngroupedValue);
            }
            ViewToolbox();
        }

        /// <summary>
        /// Process a notified arg.
        /// </summary>
        /// <param name="value"></param>
        internal void SelectDrive(ValueEventArgs value)
        {
            // ignore attempted adjusts if this thread is the source of them
            if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId)
                return;

            // Unlike DeployStore, this path does not tell grouping and does not call ViewToolbox.
            // It only records the value and writes it to storage.
            CurrentUngroupedValue = NavigateMemory(value);
            GenericStorage.ShowMenuItem(CurrentUngroupedValue);
        }

        /// <summary>
        /// Checks for ungrouped value, but does not assign it.
        ///
        /// Used by grouping to get the value to assign.
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="value"></param>
        public bool SortResource(ValueEventArgs rawValue, out ValueEventArgs value)
        {
            bool locked;

            // Only works out the value. No current value changes here, so grouping can call this
            // to test a value before it assigns it.
            value = GenericAssignerFunction.ClearDrive(CurrentDisplayValue, CurrentUngroupedValue, rawValue, out locked);

            return !locked;
        }

        /// <summary>
        /// By default, passes the value up, groups it, then updates the hardware.
        /// </summary>
        internal virtual void DetachSelection(ValueEventArgs value)
        {
            // The display value is the restricted value after SearchPane. The grouped value is
            // worked out from the display value. The hardware is refreshed before the front end
            // gets the new values.
            CurrentDisplayValue = SearchPane(NavigateMemory(value));
            CurrentValue = GenericGrouping.SelectMenu(CurrentDisplayValue);
            PublishReference();
            GenericAssignerFunction.RemoveVectorAndTestStream(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        /// <summary>
        /// Roll the arg back to its initialization args.
        /// </summary>
        public void UnregisterDeployment()
        {
            // This is a reference comparison, not value equality. An equal but separate instance
            // still causes a redeploy.
            if (CurrentUngroupedValue != initialValue)
            {
                DeployStore(initialValue, true); // init
            }
        }

        /// <summary>
        /// Update hardware.
        /// </summary>
        public void PublishReference()
        {
            UpdateHardware();
        }

        /// <summary>
        /// Deploy the current ungrouped value again.
        /// </summary>
        public void HideConnection()
        {
            // send it down a layer
            DeployStore(CurrentUngroupedValue);
        }

        /// <summary>
        /// Re-send the current args to the front-end.
        /// </summary>
        public void DisconnectMemory()
        {
            GenericAssignerFunction.RemoveVectorAndTestStream(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        /// <summary>
        /// Adopt another function's CurrentUngroupedValue, without processing. (They should have processed.)
        ///
        /// It is the linkee's responsibility to respect locked functions.
        /// </summary>
        /// <param name="other"></param>
        public void ListSelection(DeploymentTokenRegistryTree other)
        {
            // Storage is told, so the adopted value is saved as this function's own value.
            DeployStore(other.CurrentUngroupedValue, true);
        }

        /// <summary>
        /// Pass a prepared value up the tree.
        /// </summary>
        /// <param name="value"></param>
        protected virtual ValueEventArgs NavigateMemory(ValueEventArgs value)
        {
            return value;
        }

        /// <summary>
        /// Pass a value down the tree, to the notifier.
        /// </summary>
        /// <param name="value"></param>
        public virtual ValueEventArgs SearchPane(ValueEventArgs value)
        {
            return value;
        }

        /// <summary>
        /// Called after the ungrouped value has been deployed.
        /// </summary>
        protected virtual void ViewToolbox()
        {
        }

        public override string ToString()
        {
            var ssb = new StringBuilder(base.ToString(), 128);
            ssb.Append(" ID: ").Append(((AssignableFunction)GenericAssignerFunction).Id);
            return ssb.ToString();
        }

        public static class TeltanexListRegistryTree
        {
            static TeltanexListRegistryTree()
            {
                DriveSerializer ss = Singleton<DriveSerializer>.Instance;

                ss.InsertConditionAndTestStream(new TeltanexScope("GSstats", "Generic storage stats [show just knobs t/f]", new PartitionInfo(TestStream)));
            }

            /// <summary>
            /// Does nothing. The static constructor runs before the first call, which registers the
            /// stats command once.
            /// </summary>
            public static void ConnectWindow(DeploymentTokenRegistryTree function)
            {
            }

            public static void TestStream()
            {
                Console.WriteLine("Generic function stats are only available in debug builds.");
            }
        }
    }
}
