/*
 * Keeps, for each AFL bus and each PFL bus regular, a six-entry array of DSP slots, one per leg,
 * and hands out the array matching a studio monitor solo source. The constructor fills a silence
 * array, reads every bus's current slots through GetPathSlots, then subscribes to each bus path's
 * valuesSet event and each bus's fontSet event. Every handler rebuilds the affected bus's array,
 * stores it in place of the old one and raises activeKeywords through NotifyChange and
 * InsertEmulator. Listeners can then re-query SortVector after any path change or assignment.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;
using PRIRORA.RoutingEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    class WindowManager
    {
        readonly List<int[]> fixedPathSlots = new List<int[]>();
        readonly List<int[]> sourceSlots = new List<int[]>();
        /// <summary>
        /// Returned for no solo source or an unknown one; every leg reads silence.
        /// </summary>
        readonly int[] silentSlots = new int[6];

        /// <summary>
        /// Assigner Scope
        /// </summary>
        public WindowManager()
        {
            for (int leg = 0; leg < silentSlots.Length; leg++)
            {
                silentSlots[leg] = FixedRoutes.SILENCE;
            }

            // The lists are filled in the order AllRegulars yields, and the handlers later find
            // entries by regular minus the minimum regular.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAflBus))
            {
                fixedPathSlots.Add(GetPathSlots(AssignerRegularity.PerAflBus, regular));
            }
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerPflBus))
            {
                sourceSlots.Add(GetPathSlots(AssignerRegularity.PerPflBus, regular));
            }

            // Subscribing last means the lists already hold an entry for each regular when the
            // first event arrives.
            SubscribeToPaths();
        }

        public int[] SortVector(AudioProcessingAssignerArgs.StudioMonitorSoloSource soloSource)
        { 
            switch(soloSource)
            {
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.None:
                    return silentSlots;
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus1:
                    // Bus 1 and bus 2 map to list positions 0 and 1, which are the first and
                    // second entries the constructor added for that bus type.
                    return fixedPathSlots[0];
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus2:
                    return fixedPathSlots[1];
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus1:
                    return sourceSlots[0];
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus2:
                    return sourceSlots[1];
                default:
                    return silentSlots;
            }
        }

        private static int[] GetPathSlots(AssignerRegularity regularity, int regular)
        {
            List<BuilderInvoker> scopes = DiskLoader.IncreaseProject.ConnectPath(regularity, regular).InsertPath.ToList<BuilderInvoker>();
            // The result always has six legs. A path with two builders gives slots for legs 0 and
            // 1 from those builders, and silence for legs 2 to 5.
            int[] result = new int[6];
            for (int leg = 0; leg < 6; leg++)
            {
                if (leg < scopes.Count)
                {
                    int slot;
                    bool validResult = scopes[leg].RebuildAddin().EditContext(out slot, 0);
                    // A builder whose slot query fails also contributes silence rather than an
                    // undefined slot.
                    result[leg] = validResult ? slot : FixedRoutes.SILENCE;
                }
                else
                {
                    result[leg] = FixedRoutes.SILENCE;
                }
            }

            return result;
        }

        private void OnFixedPathChanged(PathFormatter path)
        {
            // A new array replaces the stored one, so an array returned earlier by SortVector
            // keeps its old slots.
            fixedPathSlots[path.UpdateWindow.Regular - AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus)]
                = GetPathSlots(AssignerRegularity.PerAflBus, path.UpdateWindow.Regular);

            NotifyChange();
        }

        private void OnSourcePathChanged(PathFormatter path)
        {
            sourceSlots[path.UpdateWindow.Regular - AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus)]
                = GetPathSlots(AssignerRegularity.PerPflBus, path.UpdateWindow.Regular);
            NotifyChange();
        }

        protected void OnFixedPathAssigned(BuilderInvoker scope)
        {
            // The offset uses the builder's own regularity, while the slots are always read for
            // the AFL bus of that regular.
            fixedPathSlots[scope.Regular - AssignerRegularityHelper.Min(scope.Regularity)]
                = GetPathSlots(AssignerRegularity.PerAflBus, scope.Regular);

            // change path assignment signal.
            NotifyChange();
        }

        protected void OnSourceAssigned(BuilderInvoker scope)
        {
            sourceSlots[scope.Regular - AssignerRegularityHelper.Min(scope.Regularity)]
                = GetPathSlots(AssignerRegularity.PerPflBus, scope.Regular);

            // change path assignment signal.
            NotifyChange();
        }

        private void SubscribeToPaths()
        {
            // All TBGroups maybe used to route audio to the studio monitor
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAflBus))
            {
                DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerAflBus, regular).valuesSet += OnFixedPathChanged;
                DiskLoader.IncreaseProject.EditSymbol(AssignerRegularity.PerAflBus, regular).fontSet += OnFixedPathAssigned;
            }

            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerPflBus))
            {
                DiskLoader.IncreaseProject.EditSymbol(AssignerRegularity.PerPflBus, regular).fontSet += OnSourceAssigned;
                DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerPflBus, regular).valuesSet += OnSourcePathChanged;
            }
        }

        private void NotifyChange()
        {
            InsertEmulator();
        }

        /// <summary>
        /// event raised when the active groups list updates.
        /// </summary>
        public event EventHandler activeKeywords;
        public void InsertEmulator()
        {
            // Copying the delegate keeps the null check and the call on the same handler list if a
            // subscriber detaches in between.
            EventHandler activeGroupsChanged = activeKeywords;
            if (activeGroupsChanged != null)
            {
                activeGroupsChanged(this, EventArgs.Empty);
            }
        }
    }
}
