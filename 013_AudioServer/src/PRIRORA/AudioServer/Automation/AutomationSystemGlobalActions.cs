/*
 * Carries out the system-wide automation actions for an AutomationSystem: enable or disable, a new
 * static mix, all-replay, discard and section-start set or clear. The enabled state changes only
 * through the callback supplied at construction, which goes through the system's licence check.
 * DisposeGroup must register the assigner functions before DisposeStream changes state, because
 * that path updates their LED and validity. Iteration over automated entities uses the list and
 * lock lent by AutomationSystem.OrderProject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using AudioServer;

namespace PRIRORA.AudioServer.Automation
{
    public class AutomationSystemGlobalActions
    {
        private static readonly SeverityTraceSource trace;

        /// <summary>
        /// Every AutomationMode except Safe and Invalid. Blocks in these modes have their writing
        /// entities dropped to replay by DeployCommand.
        /// </summary>
        private static readonly HashSet<AutomationMode> keepableModes;

        private readonly AutomationSystem automationSystem;
        private readonly Action<bool> setEnabledStateCallback;

        private AutomationGlobalActionFunctions automationAssignerFunctions;

        static AutomationSystemGlobalActions()
        {
            trace = new SeverityTraceSource("AutomationSystemGlobalActions", System.Diagnostics.SourceLevels.Warning);

            keepableModes = new HashSet<AutomationMode>(
                Enum.GetValues(typeof(AutomationMode))
                    .Cast<AutomationMode>()
                    .Except(new[]{
                        AutomationMode.Safe,
                        AutomationMode.Invalid,
                        AutomationMode.Invalid}));
        }

        public AutomationSystemGlobalActions(
            AutomationSystem automationSystem,
            Action<bool> automationSystemSetEnabledStateCallback)
        {
            this.automationSystem = automationSystem;
            setEnabledStateCallback = automationSystemSetEnabledStateCallback;
        }

        /// <summary>
        /// May be called once only. A second registration or a null argument asserts.
        /// </summary>
        internal void DisposeGroup(AutomationGlobalActionFunctions assignerFunctions)
        {
            PriroraAssert.Assert(assignerFunctions != null);

            PriroraAssert.Assert(automationAssignerFunctions == null,
                "Attempt to register more than one set of AutomationAssignerFunctions with AutomationSystemGlobalActions.");
            automationAssignerFunctions = assignerFunctions;
        }

        /// <summary>
        /// The lock is held for the whole loop. The action must not add entities, because the list
        /// is enumerated in place.
        /// </summary>
        private void ForEachAutomatedEntity(Action<AutomatedEntity> action)
        {
            System.Collections.Generic.IReadOnlyCollection<AutomatedEntity> pendingData;
            object lockObj;
            automationSystem.OrderProject(out pendingData, out lockObj);

            lock (lockObj)
            {
                foreach (AutomatedEntity func in pendingData)
                {
                    action(func);
                }
            }
        }

        internal void DisposeStream(bool enable, bool createWritePass = true)
        {
            // Does nothing when the requested state already holds. Disabling always proceeds.
            // Enabling also requires a valid licence, and shows the licence warning when it fails.
            if (enable != automationSystem.AutomationEnabled)
            {
                if (!enable || AutomationSystem.LicenceValid(true))
                {
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "Setting Automation Enable to {0}",
                        enable);

                    // The auto-enable mix pass is stored before the state flips, and only when
                    // enabling.
                    if (createWritePass && enable)
                    {
                        MixPass command = automationSystem.StaticMixPassBuilder.AddCommand(MixPassNameGenerator.CreateAutoEnableMixName());
                        automationSystem.MixPassStore.ViewControl(command);
                    }

                    setEnabledStateCallback(enable);

                    // Runs after the callback so the glider sees the new state.
                    automationSystem.AutomationAutoglider.ReleaseGlidesIfAutomationDisabled();

                    // Changing the AutomationEnabled state changes the value from which everything is calculated for next frame.  Force an update
                    // of the newTournamentIndex to ensure that considered next tournament index is correct.
                    automationSystem.AutomationPlayer.FormatStream();

                    if (!enable)
                    {
                        ForEachAutomatedEntity(func => func.ClearChangedWhilstProtectedFlag());
                    }

                    // Reads the actual state after the callback rather than the requested value.
                    automationAssignerFunctions.AutoEnableFunction
                        .SendToDisplays((automationSystem.AutomationEnabled) ? LedValueEventArgs.On : LedValueEventArgs.Off);

                    automationAssignerFunctions.UpdateFunctionValidity();
                }
            }
        }

        /// <summary>
        /// Does nothing without a licence. The new mix pass is stored first, then automation is
        /// enabled without an extra auto-enable pass. If automation is already enabled,
        /// DisposeStream does nothing.
        /// </summary>
        internal void BatchBuildEmulator()
        {
            if (AutomationSystem.LicenceValid(true))
            {
                MixPass command = automationSystem.StaticMixPassBuilder.AddCommand(MixPassNameGenerator.CreateNewMixName());
                automationSystem.MixPassStore.ReplaceResource(command, NodeContext.reasonCount, false, false);

                DisposeStream(true, false);
            }
        }

        internal void DeployCommand()
        {
            //from the pending data manager get a list of all the updated stub elements
            IReadOnlyList<AutomatedEntity> controls = automationSystem.PendingDataManager.UpdateStub();

            DeployCommand(controls);
        }

        internal void DeployCommand(System.Collections.Generic.IReadOnlyList<AutomatedEntity> controls)
        {
            if (automationSystem.AutomationEnabled)
            {
                // If there are any controls in write when replay is selected
                // for the selected automation blocks, then replay their values

                Dictionary<AutoBlock, AutomationMode> dictionary = automationSystem.AutomationModeManager.GetModesForBlocks();

                // A block missing from the dictionary counts as not keepable.
                bool IsInKeepableMode(AutoBlock author) =>
                    dictionary.TryGetValue(author, out var mode) &&
                    keepableModes.Contains(mode)
                    ;

                HashSet<AutoBlock> hashset =
                        new HashSet<AutoBlock>(
                                Enum.GetValues(typeof(AutoBlock))
                                    .Cast<AutoBlock>()
                                    .Where(IsInKeepableMode));

                foreach (AutomatedEntity func in controls)
                {
                    // For example, an entity in write whose block is in Safe mode stays in write,
                    // while one whose block is in any other listed mode enters replay.
                    if (func.InWrite() && hashset.Contains(func.AutoBlock))
                    {
                        func.EnterReplay();
                    }
                }
            }
            else
            {
                trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    0,
                    "AllReplay requested, but automation system isn't enabled.");
            }
        }

        internal void ReplacePage()
        {
            automationSystem.AutomationPlayer.SearchVector();
        }

        internal void UpdateStub()
        {
            // Uses the most recent raw timecode frame as the section start, which makes Set
            // invalid and Clear valid.
            automationSystem.UncheckOutline(automationSystem.UnfilteredIncomingFrameCount);
        }

        internal void InsertEmulator()
        {
            automationSystem.UncheckOutline(null);
        }
    }
}
