/*
 * Implements master/slave grouping between items. TeltanexDesigner binds a designer to one
 * IconDesigner and declares hooks to transform an outgoing value, accept a new input and route a
 * value to the masters. ProjectLoader keeps the masters an object follows, each with a value
 * captured on attach, and the dependents following it; GenerateOutline and ClearMenu update both
 * sides together. UpdateDisk folds the masters into the owned item, refreshes dependents and
 * recurses into their UpdateDisk, with subclasses supplying the per-master arithmetic. One lock
 * shared by every instance guards all grouping state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class TeltanexDesigner
    {
        /// <summary>
        /// The item this designer is attached to, exposed as ProcessTextFile.
        /// </summary>
        private readonly IconDesigner activeManager;

        // Do stuff to input values
        public abstract ValueEventArgs CopyEmulator(ValueEventArgs nextPropStore, bool syncObjectCache = true);

        // Do stuff with final input value of grouping object (result of the 'send' functions above)
        public abstract void UpdateDisk(ValueEventArgs nextPropStore);

        // Take input/output value from linked ungrouping, manipulate it grouping-wise and return for send
        public abstract ValueEventArgs ShowXmlFile(ValueEventArgs nextPropStore);

        protected TeltanexDesigner(IconDesigner nextPropStore)
        {
            this.activeManager = nextPropStore;
        }

        public IconDesigner ProcessTextFile
        {
            get
            {
                return this.activeManager;
            }
        }

        /// <summary>
        /// Default: no item list and the out flag true; PathProvider and ProjectOptions return
        /// their masters or dependents instead.
        /// </summary>
        public virtual IconDesigner[] EditDrive(out bool nextPropStore)
        {
            nextPropStore = true;
            return null;
        }
    }

    public abstract class ProjectLoader : TeltanexDesigner
    {
        /// <summary>
        /// Masters this object follows, each paired with the value captured on attach; null
        /// whenever there are none, which every reader checks.
        /// </summary>
        private HashSet<OptionsQueue> firstName;
        /// <summary>
        /// Items whose grouping follows this object, its dependents; also null when empty.
        /// </summary>
        private HashSet<IconDesigner> filterInitialized;

        /// <summary>
        /// When set, this object takes its master's raw value: it is copied on attach and pushed in
        /// by the master's UpdateDisk, instead of being recomputed through CopyEmulator.
        /// </summary>
        private readonly bool firstKeywords;
        /// <summary>
        /// Whether more than one master may be attached (DeployAspect); when false, GenerateOutline
        /// refuses a second one.
        /// </summary>
        private readonly bool outputLength;
        /// <summary>
        /// Suspension flag set through TestClient (DisposeWindow); while true, masters are skipped
        /// in every fold and the masters' UpdateDisk does not refresh this object.
        /// </summary>
        private bool handlerDisposed;

        /// <summary>
        /// Tells CloseFunction whether a master is being attached (first member) or detached
        /// (second member).
        /// </summary>
        public enum VectorContext
        {
            nextPropStore,
            syncObjectCache
        }

        protected abstract ValueEventArgs CheckMenuItem(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, bool wrapperDisposed);

        protected abstract ValueEventArgs NavigateDialog(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager);

        protected ProjectLoader(IconDesigner nextPropStore, bool syncObjectCache = true, bool activeManager = false)
            : base(nextPropStore)
        {
            this.outputLength = syncObjectCache;
            this.firstKeywords = activeManager;
        }

        protected static readonly SeverityTraceSource wrapperDisposed = new SeverityTraceSource("MasterSlaveGenericGrouping", true);
        /// <summary>
        /// Shared empty list returned when a set is null; callers only ever get it wrapped
        /// read-only.
        /// </summary>
        private static readonly List<IconDesigner> timerInstance = new List<IconDesigner>();

        /// <summary>
        /// One lock for all ProjectLoader instances, so changes to any object's masters or
        /// dependents are serialised together; Monitor locks are re-entrant, which lets ShowXmlFile
        /// recurse into masters while holding it.
        /// </summary>
        protected static object lastUri = new object();

        public bool DeployAspect
        {
            get
            {
                return this.outputLength;
            }
        }

        public bool DisposeWindow
        {
            get
            {
                return this.handlerDisposed;
            }
        }

        private void RemoveResource()
        {
        }

        /// <summary>
        /// Returns the master items as a list built under the lock, so later attach or detach calls
        /// do not change the returned collection.
        /// </summary>
        public ReadOnlyCollection<IconDesigner> FormatDialog()
        {
            List<IconDesigner> list;

            lock (lastUri)
            {
                if (this.firstName == null)
                {
                    list = timerInstance;
                }
                else
                {
                    list = this.firstName.Select(RebuildNetwork).ToList();
                }
            }

            return list.AsReadOnly();
        }

        /// <summary>
        /// Same as FormatDialog but for the dependents, copied into a new list.
        /// </summary>
        public ReadOnlyCollection<IconDesigner> DisconnectEditor()
        {
            List<IconDesigner> list;

            lock (lastUri)
            {
                if (this.filterInitialized == null)
                {
                    list = timerInstance;
                }
                else
                {
                    list = new List<IconDesigner>(this.filterInitialized);
                }
            }

            return list.AsReadOnly();
        }

        // Call this to add a version of this object as a grouping master. If SendGroupValue is true then the grouped value of the 'this' object
        // is sent to the 'addMeAsGrouping' object
        public void GenerateOutline(IconDesigner nextPropStore, bool syncObjectCache = false, bool activeManager = false)
        {
            // b is the value stored with the new master; c is the optional replacement for this
            // item's own value.
            ValueEventArgs b, c;

            lock (lastUri)
            {
                if (this.firstName == null)
                {
                    this.firstName = new HashSet<OptionsQueue>();
                }

                // In single-master mode with a master already present, the call is logged and
                // abandoned without touching either side or notifying anyone.
                if (!this.outputLength && this.firstName.Any())
                {
                    wrapperDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to add grouping master to {0}, but it already has a master and is only allowed one.", this.ProcessTextFile);
                    return;
                }
                else
                {
                    // Sending: store the master's display value and let CloseFunction decide
                    // whether this item's own value changes (by default it does not).
                    if (syncObjectCache)
                    {
                        b = nextPropStore.CurrentDisplayValue;
                        c = this.CloseFunction(VectorContext.nextPropStore, nextPropStore.CurrentValue, this.ProcessTextFile.CurrentUngroupedValue);
                        if (c != null)
                            this.ProcessTextFile.QuotePage(c);
                    }
                    else
                    {
                        // Not sending: store the master's DisposeOptions; a raw-copy object that
                        // is not suspended takes the master's ungrouped value, otherwise the item
                        // reapplies its own DisposeOptions.
                        b = nextPropStore.DisposeOptions;
                        if (this.firstKeywords && !this.handlerDisposed)
                        {
                            this.ProcessTextFile.QuotePage(nextPropStore.CurrentUngroupedValue);
                        }
                        else
                        {
                            this.ProcessTextFile.CopyCommand(this.ProcessTextFile.DisposeOptions, true);
                        }
                    }

                    // Both links are made under the same lock so the master and dependent sets
                    // stay mirrored; the master's grouping must be a ProjectLoader or the cast
                    // throws.
                    this.firstName.Add(new OptionsQueue(b, nextPropStore));
                    ((ProjectLoader)nextPropStore.GenericGrouping).SaveMenu(this.ProcessTextFile);
                }
            }

            // Outside the lock, recompute this item from the new master set and propagate to
            // dependents, then call the AttachNode hook.
            this.UpdateDisk(this.ProcessTextFile.CurrentUngroupedValue);

            // And let grouper know that output state changed
            this.AttachNode(nextPropStore, activeManager);
        }

        // Just remove grouping master value (keeping the value in the current value)
        public void ClearMenu(IconDesigner nextPropStore = null, bool syncObjectCache = false)
        {
            // Matches are collected first because a HashSet cannot be modified while it is being
            // enumerated.
            List<OptionsQueue> removeQueueTemp = new List<OptionsQueue>();

            lock (lastUri)
            {
                if (this.firstName != null)
                {
                    foreach (OptionsQueue a in this.firstName)
                    {
                        // A null argument selects every master.
                        if (nextPropStore == null || nextPropStore == a.DeployIcon)
                        {
                            removeQueueTemp.Add(a);
                        }
                    }

                    foreach (OptionsQueue a in removeQueueTemp)
                    {
                        IconDesigner m = a.DeployIcon;
                        ValueEventArgs c;

                        // Lets a subclass adjust this item's value for the detached master; the
                        // default null leaves the current value in place.
                        c = this.CloseFunction(VectorContext.syncObjectCache, m.CurrentValue, this.ProcessTextFile.CurrentUngroupedValue);
                        if (c != null)
                            this.ProcessTextFile.QuotePage(c);

                        ((ProjectLoader)(m.GenericGrouping)).IncreaseWindow(this.ProcessTextFile);
                        this.firstName.Remove(a);
                    }

                    // Resetting to null keeps the rule that an empty master set is represented by
                    // null.
                    if (!this.firstName.Any())
                    {
                        this.firstName = null;
                    }
                }
            }

            // Recompute and propagate without the removed masters, then call InsertSymbol for each
            // one, all outside the lock.
            this.UpdateDisk(this.ProcessTextFile.CurrentUngroupedValue);

            foreach (OptionsQueue a in removeQueueTemp)
            {
                this.InsertSymbol(a.DeployIcon, syncObjectCache);
            }
        }

        /// <summary>
        /// Empty hooks run after a master is attached or detached, receiving the master and the
        /// caller's flag.
        /// </summary>
        protected virtual void AttachNode(IconDesigner nextPropStore, bool syncObjectCache = false)
        { }

        protected virtual void InsertSymbol(IconDesigner nextPropStore, bool syncObjectCache = false)
        { }

        /// <summary>
        /// Called on the master's side by GenerateOutline; the set ignores duplicates.
        /// </summary>
        private void SaveMenu(IconDesigner nextPropStore)
        {
            if (this.filterInitialized == null)
            {
                this.filterInitialized = new HashSet<IconDesigner>();
            }

            lock (lastUri)
            {
                this.filterInitialized.Add(nextPropStore);
            }
        }

        /// <summary>
        /// Mirror of SaveMenu, called by ClearMenu; the set becomes null once the last dependent
        /// leaves.
        /// </summary>
        private void IncreaseWindow(IconDesigner nextPropStore)
        {
            lock (lastUri)
            {
                if (this.filterInitialized != null)
                {
                    this.filterInitialized.Remove(nextPropStore);
                    if (!this.filterInitialized.Any())
                    {
                        this.filterInitialized = null;
                    }
                }
            }
        }

        public void TestClient(bool nextPropStore)
        {
            bool oldVal = this.handlerDisposed;

            lock (lastUri)
            {
                this.handlerDisposed = nextPropStore;
            }

            // Only a real change triggers UpdateDisk, which recomputes this item with or without
            // its masters and pushes the result onward.
            if (this.handlerDisposed != oldVal)
            {
                // Make sure downstream things are notified of changed status
                this.UpdateDisk(this.ProcessTextFile.CurrentUngroupedValue);
            }
        }

        /// <summary>
        /// Folds CheckMenuItem over the masters, each step getting the master's display value, its
        /// stored value and the running result; a null result stops the fold and is returned. The
        /// order follows HashSet enumeration, and the input comes back untouched while suspended or
        /// without masters.
        /// </summary>
        public sealed override ValueEventArgs CopyEmulator(ValueEventArgs nextPropStore, bool syncObjectCache = true)
        {
            ValueEventArgs toChain = nextPropStore;

            lock (lastUri)
            {
                if (!this.handlerDisposed && this.firstName != null)
                {
                    foreach (OptionsQueue m in this.firstName)
                    {
                        ValueEventArgs val = m.DeployIcon.CurrentDisplayValue;
                        toChain = this.CheckMenuItem(val, m.SearchPartition, toChain, syncObjectCache);
                        if (toChain == null)
                            break;
                    }
                }
            }

            return toChain;
        }

        /// <summary>
        /// Folds NavigateDialog over the masters the same way, without early exit, and hands the
        /// result to this item.
        /// </summary>
        public sealed override void UpdateDisk(ValueEventArgs nextPropStore)
        {
            ValueEventArgs toChain = nextPropStore;

            lock (lastUri)
            {
                if (!this.handlerDisposed && this.firstName != null)
                {
                    foreach (OptionsQueue m in this.firstName)
                    {
                        ValueEventArgs val = m.DeployIcon.CurrentDisplayValue;
                        toChain = this.NavigateDialog(val, m.SearchPartition, toChain);
                    }
                }
            }

            this.ProcessTextFile.CleanPlugin(toChain);

            IconDesigner[] va = null;
            lock (lastUri)
            {
                if (this.filterInitialized != null)
                {
                    foreach (IconDesigner m in this.filterInitialized)
                    {
                        ProjectLoader li = (ProjectLoader)m.GenericGrouping;

                        // Raw-copy dependents receive this call's input, not the folded result.
                        if (li.firstKeywords && !li.handlerDisposed)
                        {
                            m.QuotePage(nextPropStore);
                        }

                        // Other active dependents whose item has CopyForm set are recomputed from
                        // their own display value; the false flag lets CopyEmulator ignore any
                        // ClientList lock, and a null result leaves the item unchanged.
                        if (m.CopyForm && !li.firstKeywords && !li.handlerDisposed)
                        {
                            ValueEventArgs outVal = m.CurrentDisplayValue;
                            ValueEventArgs val = li.CopyEmulator(outVal, false);
                            if (val != null)
                                m.QuotePage(val);
                        }
                    }

                    // The dependents are copied so the recursive calls below can run outside the
                    // lock.
                    va = this.filterInitialized.ToArray();
                }
            }

            if (va != null)
            {
                // Send new input event up the grouping chain
                foreach (IconDesigner m in va)
                {
                    // Each dependent recomputes from its own ungrouped value and in turn
                    // propagates further.
                    m.GenericGrouping.UpdateDisk(m.CurrentUngroupedValue);
                }
            }
        }

        /// <summary>
        /// Passes the value through each master in turn: AttachContext combines it with the
        /// master's display value, then the master's own ShowXmlFile carries it further up, and
        /// each master's result feeds the next.
        /// </summary>
        public sealed override ValueEventArgs ShowXmlFile(ValueEventArgs nextPropStore)
        {
            ValueEventArgs val;
            ValueEventArgs toChain = nextPropStore;

            lock (lastUri)
            {
                if (!this.handlerDisposed && this.firstName != null)
                {
                    foreach (OptionsQueue a in this.firstName)
                    {
                        IconDesigner m = a.DeployIcon;

                        val = this.AttachContext(m.CurrentDisplayValue, toChain);
                        toChain = m.GenericGrouping.ShowXmlFile(val);
                    }
                }
            }

            return toChain;
        }

        /// <summary>
        /// Default ignores the master's display value and returns the running value.
        /// </summary>
        protected virtual ValueEventArgs AttachContext(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache)
        {
            return syncObjectCache;
        }

        // Can be overridden so that grouping output generation can reflect status of their parent (e.g. for nullable assigners)
        protected virtual ValueEventArgs CloseFunction(VectorContext nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
        {
            // Null tells the caller to leave this item's value unchanged.
            return null;
        }

        private static IconDesigner RebuildNetwork(OptionsQueue nextPropStore)
        {
            return nextPropStore.DeployIcon;
        }

        /// <summary>
        /// Immutable pair of the value stored when a master was attached (SearchPartition) and the
        /// master item itself (DeployIcon).
        /// </summary>
        private class OptionsQueue  // Store a thingo and grouping master
        {
            private readonly ValueEventArgs nextPropStore;
            private readonly IconDesigner syncObjectCache;

            public OptionsQueue(ValueEventArgs nextPropStore, IconDesigner syncObjectCache)
            {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = syncObjectCache;
            }

            public ValueEventArgs SearchPartition
            {
                get { return nextPropStore; }
            }

            public IconDesigner DeployIcon
            {
                get { return syncObjectCache; }
            }

            private void PrintStub()
            {
            }
        }
    }
}
