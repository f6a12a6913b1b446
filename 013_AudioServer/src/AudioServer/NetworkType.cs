/*
 * Tracks which solo functions are active at each solo priority level. While the Input Solo
 * Priority option is on, input solos override bus solos. When the first input solo comes on while
 * bus solos are active, the active bus functions are copied into a snapshot, switched off and
 * given an override LED. Releasing the last input solo switches the snapshot back on. A new bus
 * solo, or turning the option off, drops the snapshot without restoring it. Set and snapshot state
 * is read and written under one lock, and calls into the functions happen after the lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class NetworkType : PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock
    {
        /// <summary>
        /// Option "InputSoloPriority", default false, kept in the showfile. Its change event drops
        /// any active override.
        /// </summary>
        private readonly PRIRORA.AudioServer.Common.CentreSectionLib.BoolOptionFunction namesEnabled;
        /// <summary>
        /// One set per priority level. The constructor fills it for every enum value, so indexing
        /// by any level never misses.
        /// </summary>
        private readonly Dictionary<SoloPriorityLevel, HashSet<PluginDictionary>> managerSet;
        /// <summary>
        /// Snapshot of the bus functions taken when entering the override. Non-null and non-empty
        /// means the override is active.
        /// </summary>
        private List<PluginDictionary> valuesInitialized;
        private readonly object variableCount;

        #region Solo Priority Level
        private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("SoloPriorityProcessingBlock");
        /// <summary>
        /// LED value applied to each overridden bus function. OrderBuilder passes null in its place
        /// on leaving.
        /// </summary>
        private static SwitchGenericAssignerFunction.LedValue previousAddress =
            new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.NotSet, LedColourType.Black);

        public NetworkType(AssignerRegularity nameToken, int reasonCount)
            : base(nameToken, reasonCount, AutoSection.Solo, LedColourType.Black, true, false)
        {
            this.managerSet = new Dictionary<SoloPriorityLevel, HashSet<PluginDictionary>>();
            this.variableCount = new object();

            lock (variableCount)
            {
                foreach (SoloPriorityLevel soloPriorityLevel in (SoloPriorityLevel[])Enum.GetValues(typeof(SoloPriorityLevel)))
                    this.managerSet.Add(soloPriorityLevel, new HashSet<PluginDictionary>());
            }

            this.StoreFunction(this.namesEnabled = new PRIRORA.AudioServer.Common.CentreSectionLib.BoolOptionFunction(
                "InputSoloPriority", nameToken, reasonCount, 0, new[] { "IPri", "Input Solo Priority" }, BoolValueEventArgs.False,
                GenericFunctionStorageClass.ShowfileStorage, GenericStorageProjectItemType.Misc, FileStorageCategory.Misc,
                AutoSection.NotSet));

            this.namesEnabled.OptionChanged += this.RebuildPlugin;
        }
        private bool DeleteAssistant
        {
            get
            {
                // The lock is reentrant, so this property is also read from inside the locked
                // blocks below.
                lock (this.variableCount)
                    return this.valuesInitialized != null && this.valuesInitialized.Count > 0;
            }
        }
        private bool ConnectPackage(SoloPriorityLevel nameToken)
        {
            lock (this.variableCount)
                return this.managerSet[nameToken].Count > 0;
        }
        /// <summary>
        /// nameToken is the function whose solo state changed, and reasonCount is its new state
        /// (true for active).
        /// </summary>
        public void UnregisterProject(PluginDictionary nameToken, bool reasonCount)
        {
            SoloPriorityLevel? soloLevel = nameToken.SoloPriorityLevel;
            if (!soloLevel.HasValue)
            {
                sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SoloActiveStateChanged called for SoloFunction {0} which has no SoloPriorityLevel specified.", nameToken);
                return;
            }
            bool add;
            lock (this.variableCount)
            {
                HashSet<PluginDictionary> set = this.managerSet[soloLevel.Value];
                // Add and Remove return false for a function already present or already absent, so
                // a repeated notification stops at the check below.
                add = reasonCount ?
                    set.Add(nameToken) :
                    set.Remove(nameToken);
            }
            if (!add)
                return;

            if (reasonCount)
                this.CopyAspect(soloLevel.Value);
            else
                this.DeployPage(soloLevel.Value);
        }
        private void CopyAspect(SoloPriorityLevel nameToken)
        {
            if (this.namesEnabled.CurrentBoolValue.BoolValue)
            {
                // Example: a channel solo goes on, no override exists yet, and two aux solos are
                // active. Both auxes are snapshotted and switched off.
                if (nameToken == SoloPriorityLevel.Input && !this.DeleteAssistant && this.ConnectPackage(SoloPriorityLevel.Bus))
                    this.DeleteBookmark();

                // A bus solo turned on during the override ends it without restoring the snapshot,
                // and the input-level functions are switched off.
                if (nameToken == SoloPriorityLevel.Bus && this.DeleteAssistant)
                    this.OrderBuilder(false, true);
            }
        }
        private void DeployPage(SoloPriorityLevel nameToken)
        {
            // Restores only when the released input was the last active one. With two channel
            // solos on, releasing one keeps the override.
            if (this.namesEnabled.CurrentBoolValue.BoolValue &&
                nameToken == SoloPriorityLevel.Input && !this.ConnectPackage(SoloPriorityLevel.Input) && this.DeleteAssistant)
                this.OrderBuilder(true, false);
        }
        private void RebuildPlugin(object nameToken, EventArgs reasonCount)
        {
            // Turning the option off during an override only drops it. Nothing is restored or
            // switched off.
            if (!this.namesEnabled.CurrentBoolValue.BoolValue && this.DeleteAssistant)
                this.OrderBuilder(false, false);
        }
        private void DeleteBookmark()
        {
            PluginDictionary[] functions = null;
            lock (this.variableCount)
            {
                // Rechecked under the lock because the caller's check was made outside it.
                if (this.DeleteAssistant)
                {
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Call to EnterInputPriorityOverride(), but already in override mode...");
                }
                else
                {
                    // Copies the set, so later adds and removes on the bus set leave the snapshot
                    // unchanged.
                    this.valuesInitialized = new List<PluginDictionary>(this.managerSet[SoloPriorityLevel.Bus]);
                    functions = this.valuesInitialized.ToArray();
                }
            }
            if (functions != null)
            {
                // Works on the array copy, so the functions are switched off and overridden
                // without holding the lock.
                foreach (PluginDictionary function in functions)
                {
                    function.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                    function.ConnectBuilder(previousAddress);
                }
            }
        }
        private void OrderBuilder(bool nameToken, bool reasonCount)
        {
            List<PluginDictionary> functions = null;
            List<PluginDictionary> ledOverridingFunctions = null;
            lock (this.variableCount)
            {
                if (!this.DeleteAssistant)
                {
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Call to LeaveInputPriorityOverride(), but not in override mode...");
                }
                else
                {
                    functions = this.valuesInitialized;
                    // Clearing the snapshot under the lock ends the override before any function
                    // is touched.
                    this.valuesInitialized = null;
                    // Copied under the lock, and used only when reasonCount is true.
                    ledOverridingFunctions = new List<PluginDictionary>(this.managerSet[SoloPriorityLevel.Input]);
                }
            }
            if (functions != null)
            {
                PluginDictionary lastProcessed = null;
                if (functions.Count > 0)
                {
                    lastProcessed = functions[0];
                    // The first snapshot function gets AttachStub before the batch and
                    // ReplaceDockingPane after it, bracketing the per-function updates.
                    lastProcessed.AttachStub();
                }
                foreach (PluginDictionary function in functions)
                {
                    // When nameToken is true, each function is restored to on. In every case
                    // ConnectBuilder(null) replaces the LED value set on entry.
                    if (nameToken)
                        function.SetValue(BoolValueEventArgs.True, false, FunctionNewValueOrigin.Unknown);

                    function.ConnectBuilder(null);
                }
                if (lastProcessed != null)
                    lastProcessed.ReplaceDockingPane();
            }
            if (ledOverridingFunctions != null && reasonCount)
            {
                // The input-level functions are switched off only when a bus solo ended the
                // override.
                foreach (PluginDictionary outputSelectFlash in ledOverridingFunctions)
                    outputSelectFlash.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
            }
        }

        public enum SoloPriorityLevel
        {
            Input,
            Bus,
        }
        #endregion
    }
}
