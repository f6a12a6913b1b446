/*
 * Holds nested types and helpers of the singleton cue manager. These are the list of display items
 * to refresh, message classes for cue actions, and a value key for filter sets. There are also
 * predicates that compare a cue with the entry at Uncheck in nextPropStore. ExtractSelection
 * starts five background worker threads, registering each with ThreadManager before starting it.
 * Only after all five start does it set queryAvailable. SearchFile runs the recall pass and then
 * the store pass, calling CloneDevice after each one that reports true.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Members have no explicit values, so their numbers follow declaration order from zero and
        /// inserting a member renumbers every one after it.
        /// </summary>
        private enum ItemsToUpdate
        {
            FiringStatus,
            MergeType,
            GroupEdit,
            /// <summary>
            /// Changes to OperationMode will result in updates to ProcessSend and/or FaderMotorisation, which take care of their own Mute indicators.
            /// </summary>
            OperationMode,
            AutoStore,
            AutoId,
            CueList,
            SelectedCue,
            CurrentCue,
            CurrentCueHasChanges,

            /// <summary>
            /// To cause outputs to be re-calcuated.
            /// </summary>
            AllSkipped,
            SkipBypass,
            BypassTriggerTimes,
            BypassInputActions,
            BypassOutputActions,
            SelectedSceneFileter,
            CrossfadeBypass,

            /// <summary>
            /// Where any assigner participating in one or more FireGroups wishes to become unlocked, give PLATFORM.FIRE_GROUPS_BYPASS_GE control to the listed assigners.
            /// </summary>
            GroupEditBypass,

            /// <summary>
            /// Where any assigner wishes to bypass it's Transition MobilisedState, give PLATFORM.TRANSITION_BYPASS control to the listed assigners.
            /// </summary>
            TransitionBypass,
            SelectedSceneCrossfadeFilter,
            GlobalCrossfadeFilter,
            CurrentCueFireProgress,
            CurrentCueTransitionProgress,
            SelectedCueInputActions,
            SelectedCueOutputActions,
            SelectedCueText,
            GlobalFilter,
            UndoFire,
            RecallMode,
            GroupEditAll,
            GoBypass,
            SceneIdBypass,
            LockedStatus,
            PreviewMode
        }

        /// <summary>
        /// Recall always runs before store, and each JoinPane call gets a label, a FilterSetMode
        /// and data from CopyPath or ViewOptions. CloneDevice runs once per true result, so zero,
        /// one or two times per call.
        /// </summary>
        private void SearchFile()
        {
            if (JoinPane("Optimise recall", FilterSetMode.Recall, CopyPath()))
                CloneDevice();
            if (JoinPane("Optimise store", FilterSetMode.Store, ViewOptions()))
                CloneDevice();
        }

        #region Vector View classes

        /// <summary>
        /// Empty abstract base, so ConditionService and ActivatorOptions can both be passed
        /// wherever a ToolboxEventArgs is expected.
        /// </summary>
        private abstract class ToolboxEventArgs
        {

        }

        /// <summary>
        /// Carries one fire request: the cue id, fire mode, inhibit flag, optional source snapshot,
        /// reason text and a thread priority.
        /// </summary>
        private class ConditionService : ToolboxEventArgs
        {
            public int CueId { get; set; }

            public FireMode FireMode { get; set; }

            /// <summary>
            /// Indicates whether the cue uses an inhibit so that auto transition doesn't happen, when firing.
            /// </summary>
            /// <remarks>
            /// Auto Transition Limit is checked and obeyed before auto transition, when applying the inhibit,
            /// triggering and firing state.
            /// </remarks>
            public bool InhibitAutoTransition { get; set; }

            /// <summary>
            /// The snapshot from which null changes are derived when firing, or null if the changes are not derived from a snapshot.
            /// </summary>
            public Snapshot ChangesSnap { get; set; }

            public string Reason { get; set; }

            public ThreadPriority Priority { get; set; }

            /// <summary>
            /// Leaves out ChangesSnap and Priority. With CueId 3 and Reason Go, the text after the
            /// type name is CueID:3, then the fire mode and inhibit flag, then Reason "Go" in
            /// quotes.
            /// </summary>
            public override string ToString()
            {
                return base.ToString() + " CueID:" + CueId + " FireMode:" + FireMode +
                    " InhibitAutoTransition:" + InhibitAutoTransition +
                    " Reason \"" + Reason + '\"';
            }
        }

        /// <summary>
        /// Has no members, so instances differ only by their type.
        /// </summary>
        private class ActivatorOptions : ToolboxEventArgs
        {
        }
        #endregion

        #region Collection entry checker

        /// <summary>
        /// Struct to implement collection entry check.
        /// </summary>
        private struct Assembly
        {
            /// <summary>
            /// With CueIdForScene, forms the whole identity that CheckComponent compares.
            /// </summary>
            public TemplateManager FilterType { get; set; }
            /// <summary>
            /// Null means no cue id; CheckComponent never matches a null id with a set one.
            /// </summary>
            public int? CueIdForScene { get; set; }

            /// <summary>
            /// Compares by value. For example, Scene[4] matches Scene[4] but not Scene[5] or
            /// Scene[None].
            /// </summary>
            public bool CheckComponent(object nameToken)
            {
                // Any argument that is not a boxed Assembly, null included, gives false, so the
                // unboxing cast below cannot fail.
                if (!(nameToken is Assembly))
                    return false;

                Assembly other = (Assembly)nameToken;

                if (FilterType != other.FilterType)
                {
                    return false;
                }

                // After this check, either both ids are set or both are null.
                if (CueIdForScene.HasValue != other.CueIdForScene.HasValue)
                {
                    return false;
                }
                // Two null ids skip this block and fall through to true.
                if (CueIdForScene.HasValue && other.CueIdForScene.HasValue)
                {
                    if (CueIdForScene.Value != other.CueIdForScene.Value)
                    {
                        return false;
                    }
                }
                return true;
            }

            public override string ToString()
            {
                // Formats the id with invariant digits, giving for example Scene[12], or Cue[None]
                // when no id is set.
                return FilterType.ToString() + '[' + (CueIdForScene.HasValue ? CueIdForScene.Value.ToString(CultureInfo.InvariantCulture) : "None") + ']';
            }
        }
        #endregion

        /// <summary>
        /// Resets both keys to Cue with no cue id, the same key as Cue[None].
        /// </summary>
        private void DeployReference()
        {
            nodeAvailable = new Assembly { FilterType = TemplateManager.Cue };
            parentTimer = new Assembly { FilterType = TemplateManager.Cue };
        }


        /// <summary>
        /// Explicit values keep 0 and 1 fixed even if the members are reordered.
        /// </summary>
        public enum GroupEditMode
        {
            AllPendingChanges = 0,
            PendingChangesFromPress = 1
        }

        /// <summary>
        /// Start all the side threads
        /// </summary>
        private void ExtractSelection()
        {
            try
            {
                // Paired with ClearDebugName in the finally block, so the name is cleared whether
                // startup succeeds or fails.
                ThreadManager.AddAndSetDebugName("Start Automation Threads");
                // actions thread
                Thread tempSession = new Thread(GenerateProcess)
                {
                    IsBackground = true,
                    Name = "Automation Action",
                    Priority = ThreadPriority.Normal
                };
                // Each thread is registered before Start. All five are background threads, so they
                // do not keep the process alive on exit.
                ThreadManager.Add(tempSession);
                tempSession.Start();

                // update thread
                Thread threadSession24 = new Thread(EditAssembly)
                {
                    IsBackground = true,
                    Name = "Automation Display",
                    Priority = ThreadPriority.Normal
                };
                ThreadManager.Add(threadSession24);
                threadSession24.Start();

                // change thread
                containerAvailable = new Thread(CleanPackage)
                {
                    IsBackground = true,
                    Name = "Automation Check for Changes",
                    Priority = ThreadPriority.Lowest
                };
                // This thread and the filter optimiser are stored in fields, containerAvailable
                // and rootSession; the other three are held only in locals.
                ThreadManager.Add(containerAvailable);
                containerAvailable.Start();

                // check thread
                rootSession = new Thread(ClearServer)
                {
                    IsBackground = true,
                    Name = "Automation Filter Optimiser",
                    Priority = ThreadPriority.Lowest
                };
                ThreadManager.Add(rootSession);
                rootSession.Start();

                // executer thread
                Thread threadSession98 = new Thread(AttachActivator)
                {
                    IsBackground = true,
                    Name = "Automation Roller",
                    Priority = ThreadPriority.Lowest
                };
                // Last of the five. The change check, filter optimiser and roller run at Lowest
                // priority, the action and display threads at Normal.
                ThreadManager.Add(threadSession98);
                threadSession98.Start();

                // the complete cue list is loaded by now
                queryAvailable = true;
            }
            catch (Exception ex)
            {
                // If creating or starting any thread throws, the threads after it are not started
                // and this call does not set queryAvailable to true; the exception is only traced.
                managerList.TraceEvent(TraceEventType.Error, 0, "StartThreads: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Every predicate here reads the entry at Uncheck in nextPropStore on each call, so
        /// results follow whatever that entry is at the time.
        /// </summary>
        private bool DisableOutline(Cue nameToken)
        {
            return (nameToken.UniqueId != (nextPropStore[Uncheck]).UniqueId);
        }

        private bool CloseComponent(Cue nameToken)
        {
            // Compares by GroupId with Equals, so the entry at Uncheck itself also passes.
            return nameToken.GroupId.Equals((nextPropStore[Uncheck]).GroupId);
        }

        private bool CloneVector(Cue nameToken)
        {
            // Excludes that entry by UniqueId first; the short-circuit means CloneDockingPane is
            // never called for it.
            return (nameToken.UniqueId != (nextPropStore[Uncheck]).UniqueId) && CloneDockingPane(nameToken);
        }

        private bool SaveNetwork(Cue nameToken)
        {
            // Applies the same test as CloneVector.
            return (nameToken.UniqueId != (nextPropStore[Uncheck]).UniqueId) && CloneDockingPane(nameToken);
        }

        private bool TestStub(Cue nameToken)
        {
            // Matches by UniqueId against userDataEnabled, not against nextPropStore.
            return (nameToken.UniqueId == userDataEnabled);
        }

        /// <summary>
        /// Cue has the value 0, so a default Assembly has FilterType Cue and a null CueIdForScene,
        /// which is Cue[None].
        /// </summary>
        private enum TemplateManager
        {
            Cue = 0,
            Scene = 1,
            SceneCrossfade = 2,
            Global = 3,
            GlobalCrossfade = 4,
            Recall = 5,
            Store = 6
        }
    }
}
