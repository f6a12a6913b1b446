/*
 * Grouping in which a function follows one or more master functions and can itself drive slaves.
 * Each master link stores the master's display value at the moment of grouping. FindUngroupedVal
 * and ProcessGrouping fold the subclass hooks GetUngroupedValue and GetDisplayValue over every
 * master. ProcessGrouping then pushes values to each slave and recurses into that slave's own
 * grouping. AddMaster and RemoveMaster update both ends of a link: this grouping's master set and
 * the master grouping's slave set. They do this under one static lock and recompute grouping
 * afterwards. While suspended as a slave, every master link is ignored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
	public abstract class MasterSlaveGenericGrouping : GenericGrouping
	{
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MasterSlaveGenericGrouping");
        public enum GroupingAction
        {
            Add,
            Remove
        }
		/// <summary>
		/// Null when there are no masters; AddMaster creates it on demand and RemoveMaster sets it
		/// back to null once it is empty.
		/// </summary>
		private HashSet<MasterConnection> masterConnections;
		/// <summary>
		/// Null when empty; it changes only through AddSlave and RemoveSlave, which a slave's
		/// grouping calls on its master's grouping.
		/// </summary>
		private HashSet<GenericFunction> slaveFunctions;
		public  bool AllowMultipleMasters => allowMultipleMasters;
		public  bool SuspendAsSlave => suspendAsSlave;
		/// <summary>
		/// When true, the slave copies the master's ungrouped value on grouping, and
		/// ProcessGrouping passes the master's ungrouped value to it, rather than recomputing the
		/// slave from its own display value.
		/// </summary>
		private readonly bool linkUngroupedToMaster;
		private readonly bool allowMultipleMasters;
		/// <summary>
		/// While true, master links are skipped in FindUngroupedVal, ProcessGrouping and
		/// ApplyUndisplayedVcaGrouping, and masters stop updating this slave.
		/// </summary>
		private bool suspendAsSlave;

        /// <summary>
        /// One list, shared by every grouping, is returned for empty results so that callers never
        /// receive null; it must therefore stay empty.
        /// </summary>
        private static readonly List<GenericFunction> s_emptyFunctionList = new List<GenericFunction>();
        /// <summary>
        /// One lock covers all groupings because linking or unlinking changes state in two
        /// groupings at once.
        /// </summary>
        protected static readonly object s_groupingLock = new object();

        public IReadOnlyList<GenericFunction> GetMasterFunctions()
        {
            IReadOnlyList<GenericFunction> results;
            lock(s_groupingLock)
            {
                // Returns a new list, so callers can iterate it after the lock is released.
                results = masterConnections?.Select(connection => connection.MasterFunction).ToList() ?? s_emptyFunctionList;
            }
            PriroraAssert.Assert(results != null);
            return results;
        }
        public IReadOnlyList<GenericFunction> GetSlaveFunctions()
        {
            IReadOnlyList<GenericFunction> results;
            lock(s_groupingLock)
            {
                results = slaveFunctions == null ? s_emptyFunctionList : new List<GenericFunction>(slaveFunctions);
            }
            PriroraAssert.Assert(results != null);
            return results;
        }
        /// <summary>
        /// Adding a master sets the reference value, adjusts this slave's ungrouped value, links
        /// both sides and then recomputes the grouped output.
        /// </summary>
        public void AddMaster(GenericFunction newMaster, bool preserveValue = false, bool moreMasterChangesToFollow = false)
        {
            PriroraAssert.Assert(newMaster != null);
            lock (s_groupingLock)
            {
                masterConnections = masterConnections ?? new HashSet<MasterConnection>();
                // A second master on a single-master grouping is only traced; nothing is added,
                // and ProcessGrouping and MasterAdded below are skipped.
                if (!allowMultipleMasters && masterConnections.Count > 0)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to add grouping master to {0}, but it already has a master and is only allowed one.", GenericFunction);
                    return;
                }
                else
                {
                    ValueEventArgs masterValWhenGrouped;
                    // With preserveValue, the master's current display value becomes the
                    // reference, and the subclass can return a new ungrouped value for the slave
                    // (null keeps the current one). Otherwise the master's InitValue is the
                    // reference, and the slave either takes the master's ungrouped value or is
                    // reset to its own InitValue.
                    if (preserveValue)
                    {
                        masterValWhenGrouped = newMaster.CurrentDisplayValue;
                        var newSlaveUngroupedValue = SlaveUngroupedValueRequiredByGroupChange(GroupingAction.Add, newMaster.CurrentValue, GenericFunction.CurrentUngroupedValue);
                        if (newSlaveUngroupedValue != null)
                        {
                            GenericFunction.EditTreeNode(newSlaveUngroupedValue);
                        }
                    }
                    else
                    {
                        masterValWhenGrouped = newMaster.InitValue;
                        if (linkUngroupedToMaster && !suspendAsSlave)
                        {
                            GenericFunction.EditTreeNode(newMaster.CurrentUngroupedValue);
                        }
                        else
                        {
                            GenericFunction.DisconnectDrive(GenericFunction.InitValue, true, FunctionNewValueOrigin.Unknown);
                        }
                    }
                    // The master's grouping is cast, so it must be a MasterSlaveGenericGrouping.
                    // AddSlave takes the same lock again, which Monitor allows on the same thread.
                    masterConnections.Add(new MasterConnection(masterValWhenGrouped, newMaster));
                    ((MasterSlaveGenericGrouping)newMaster.GenericGrouping).AddSlave(GenericFunction);
                }
            }
            // Runs after the lock is released; ProcessGrouping takes the lock only around its own
            // reads and calls SearchAction and slave updates outside it.
            ProcessGrouping(GenericFunction.CurrentUngroupedValue);
            MasterAdded(newMaster, moreMasterChangesToFollow);
        }

        protected virtual void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
        {
        }

        /// <summary>
        /// A null masterFunction removes every master.
        /// </summary>
        public void RemoveMaster(GenericFunction masterFunction = null, bool moreMasterChangesToFollow = false)
        {
            // Matches are collected first because a HashSet cannot be changed while a foreach over
            // it is running.
            var masterConnectionsToRemove = new List<MasterConnection>();
            lock (s_groupingLock)
            {
                if (masterConnections != null)
                {
                    foreach (var connection in masterConnections)
                    {
                        if (masterFunction == null || masterFunction == connection.MasterFunction)
                        {
                            masterConnectionsToRemove.Add(connection);
                        }
                    }
                    foreach (var connection in masterConnectionsToRemove)
                    {
                        // The variable slaveFunction holds the connection's master. Its current
                        // value goes to the subclass hook with GroupingAction.Remove, and this
                        // function is dropped from that master's slave set.
                        var slaveFunction = connection.MasterFunction;
                        var newSlaveUngroupedValue = SlaveUngroupedValueRequiredByGroupChange(GroupingAction.Remove, 
                                                slaveFunction.CurrentValue, GenericFunction.CurrentUngroupedValue);
                        if (newSlaveUngroupedValue != null)
                        {
                            GenericFunction.EditTreeNode(newSlaveUngroupedValue);
                        }
                        (slaveFunction.GenericGrouping as MasterSlaveGenericGrouping).RemoveSlave(GenericFunction);
                        masterConnections.Remove(connection);
                    }
                    // Reset to null so that an emptied set looks the same as a never-grouped one
                    // to every null check.
                    if (masterConnections.Count == 0)
                    {
                        masterConnections = null;
                    }
                }
            }
            ProcessGrouping(GenericFunction.CurrentUngroupedValue);
            // The hooks fire once for each removed master, after the output has been recomputed
            // and outside the lock.
            foreach (var connection in masterConnectionsToRemove)
            {
                MasterRemoved(connection.MasterFunction, moreMasterChangesToFollow);
            }
        }

        protected virtual void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
        {
        }

        private void AddSlave(GenericFunction slaveFunction)
        {
            PriroraAssert.Assert(slaveFunction != null);
            // Only AddMaster calls this, and it already holds s_groupingLock, so the lazy creation
            // here runs under that lock.
            slaveFunctions = slaveFunctions ?? new HashSet<GenericFunction>();
            lock (s_groupingLock)
            { 
                slaveFunctions.Add(slaveFunction);
            }
        }

        private void RemoveSlave(GenericFunction slaveFunction)
        {
            PriroraAssert.Assert(slaveFunction != null);
            lock (s_groupingLock)
            {
                if (slaveFunctions != null)
                {
                    slaveFunctions.Remove(slaveFunction);
                    // Set back to null when empty, matching the null checks in GetSlaveFunctions
                    // and ProcessGrouping.
                    if (slaveFunctions.Count == 0)
                    {
                        slaveFunctions = null;
                    }
                }
            }
        }

        public void SetSuspendAsSlave(bool suspend)
        {
            bool oldsuspendAsSlave;
            lock (s_groupingLock)
            {
                oldsuspendAsSlave = suspendAsSlave;
                suspendAsSlave = suspend;
            }
            // ProcessGrouping runs only when the flag actually changes; setting the same value
            // again does nothing more.
            if (suspendAsSlave != oldsuspendAsSlave)
            {
                ProcessGrouping(GenericFunction.CurrentUngroupedValue);
            }
        }

        /// <summary>
        /// Inverts the grouping by asking each master in turn for the ungrouped value that gives
        /// the desired display value. For example, with offset grouping, a desired value of 5 and a
        /// master that moved from 0 to 2 gives 3. A null from any master, for instance under
        /// lockout, ends the loop and is returned.
        /// </summary>
        public sealed override ValueEventArgs FindUngroupedVal(ValueEventArgs desiredDisplayVal, bool respectLockout = true)
        {
            PriroraAssert.Assert(desiredDisplayVal != null);
            ValueEventArgs nextUngroupedValue = desiredDisplayVal;
            lock (s_groupingLock)
            {
                if (!suspendAsSlave && masterConnections != null)
                {
                    foreach (var connection in masterConnections)
                    {
                        nextUngroupedValue = GetUngroupedValue(connection.MasterFunction.CurrentDisplayValue, connection.MasterDisplayValWhenGrouped, nextUngroupedValue, respectLockout);
                        if (nextUngroupedValue == null)
                        {
                            break;
                        }
                    }
                }
            }
            
            return nextUngroupedValue;
        }

        public sealed override void ProcessGrouping(ValueEventArgs ungroupedVal)
        {
            var currentGroupedOutput = ungroupedVal;
            lock (s_groupingLock)
            {
                if (!suspendAsSlave && masterConnections != null)
                {
                    foreach (var connection in masterConnections)
                    {
                        // Each master is applied to the previous result: two offset masters that
                        // have each moved by +1 turn an ungrouped 0 into a displayed 2.
                        currentGroupedOutput = GetDisplayValue(connection.MasterFunction.CurrentDisplayValue, connection.MasterDisplayValWhenGrouped, currentGroupedOutput);
                    }
                }
            }

            // Called outside the lock with the final grouped value.
            GenericFunction.SearchAction(currentGroupedOutput);

            // Refresh anything downstream
            GenericFunction[] namesArray = null;
            lock (s_groupingLock)
            {
                if (slaveFunctions != null)
                {
                    foreach (var slave in slaveFunctions)
                    {
                        var slaveGrouping = (MasterSlaveGenericGrouping)slave.GenericGrouping;
                        if (slaveGrouping.linkUngroupedToMaster && !slaveGrouping.suspendAsSlave)
                        {
                            // Slave offsets relative to master, in which case the master stays at its display value and the slave uses its ungrouped value.
                            slave.EditTreeNode(ungroupedVal);
                        }
                        else if ((!slave.AssignedControlTouched)
                            && (!(slave as ICanRequestAutoNullAsSlave)?.AutoNullToCancelMasterChanges
                            ?? true))
                        {
                            // Untouched slaves are skipped unless they request auto-null to cancel master changes.
                            continue;
                        }
                        else if (!slaveGrouping.linkUngroupedToMaster && !slaveGrouping.suspendAsSlave)
                        {
                            // This slave keeps its display value, and its ungrouped value is
                            // recomputed against this master's new value without lockout; a null
                            // result leaves the slave unchanged.
                            var slaveVal = slave.CurrentDisplayValue;

                            // Request the ungrouped value without lockout
                            var newGroupedVal = slaveGrouping.FindUngroupedVal(slaveVal, false);
							if (newGroupedVal != null)
                            {
                                slave.EditTreeNode(newGroupedVal);
                            }
                        }
                    }
                    // A copy is taken so that each slave's ProcessGrouping runs outside the lock
                    // without iterating the live set.
                    namesArray = slaveFunctions.ToArray();
                }
            }

            if (namesArray != null)
            {
                foreach (var slave in namesArray)
                {
                    // Each slave recomputes its own output and in turn refreshes its own slaves,
                    // so the links must not form a loop.
                    slave.GenericGrouping.ProcessGrouping(slave.CurrentUngroupedValue);
                }
            }
        }

        /// <summary>
        /// For each master, the subclass first adds that master's undisplayed part, and then the
        /// master applies its own masters, so offsets build up along the whole chain.
        /// </summary>
        public sealed override ValueEventArgs ApplyUndisplayedVcaGrouping(ValueEventArgs displayVal)
        {
            var nextDisplayValue = displayVal;
            lock (s_groupingLock)
            {
                if (!suspendAsSlave && masterConnections != null)
                {
                    foreach (var connection in masterConnections)
                    {
                        var masterFunction = connection.MasterFunction;

                        // Add in undisplayed master value
                        ValueEventArgs addVal = AddUndisplayedVcaOffset(masterFunction, nextDisplayValue);

                        nextDisplayValue = masterFunction.GenericGrouping.ApplyUndisplayedVcaGrouping(addVal);
                    }
                }
            }
            
            return nextDisplayValue;
        }

        protected MasterSlaveGenericGrouping(GenericFunction genericFunction, bool allowMultipleMasters = true, bool linkUngroupedToMaster = false)
            : base(genericFunction)
        {
            // With false, AddMaster traces and refuses a second master.
            this.allowMultipleMasters = allowMultipleMasters;
            this.linkUngroupedToMaster = linkUngroupedToMaster;
        }

        /// <summary>
        /// Returning null means the change is blocked; FindUngroupedVal stops and returns null.
        /// </summary>
        protected abstract ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout);
        protected abstract ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal);

        internal override bool CopyCondition()
        {
            // True only when the function is in no group at all, as neither master nor slave.
            return (GetMasterFunctions().Count == 0) && (GetSlaveFunctions().Count == 0);
        }

        internal override void IncreaseProject(GenericGrouping source)
        {
            // The suspend flag is copied only when the source is also a master/slave grouping;
            // otherwise nothing changes.
            if ((source as MasterSlaveGenericGrouping)?.SuspendAsSlave is bool masterSlave)
            {
                SetSuspendAsSlave(masterSlave);
            }
        }

        /// <summary>
        /// Pairs a master with its display value at grouping time, which relative groupings use as
        /// the zero point for later moves of the master.
        /// </summary>
        private class MasterConnection
        {
            private readonly ValueEventArgs masterDisplayValWhenGrouped;
            private readonly GenericFunction masterFunction;

            public MasterConnection(ValueEventArgs masterDisplayValWhenGrouped, GenericFunction masterFunction)
            {
                this.masterDisplayValWhenGrouped = masterDisplayValWhenGrouped;
                this.masterFunction = masterFunction;
            }

            public ValueEventArgs MasterDisplayValWhenGrouped => masterDisplayValWhenGrouped;

            public GenericFunction MasterFunction => masterFunction;
        }

        protected virtual ValueEventArgs AddUndisplayedVcaOffset(GenericFunction masterGenericFunction, ValueEventArgs displayVal)
        {
            // The default adds nothing from the master.
            return displayVal;
        }

        protected virtual ValueEventArgs SlaveUngroupedValueRequiredByGroupChange(
                GroupingAction action, 
                ValueEventArgs masterVal, 
                ValueEventArgs slaveUngroupedVal)
        {
            // The default null leaves the slave's ungrouped value unchanged when a master is added
            // or removed.
            return null;
        }

    }
}
