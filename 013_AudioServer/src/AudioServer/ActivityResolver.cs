/*
 * Turns path-list inputs into store updates and sends path sets back to the displays. Input
 * accepts only ActionPathListValueEventArgs. It maps the Replace, Add or Remove action to a
 * StoreDictionary.DiskOptions value, reduces the paths to a set of Regular numbers that share the
 * first path's regularity, and passes them to the shared store through UpdateStub. CloseSymbol
 * goes the other way, turning a set of Path objects into a PathListValueEventArgs sent to the
 * displays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ActivityResolver : AssignerFunction
    {
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("LinkedPathsAssignerFunction");
        private static readonly ActionPathListValueEventArgs defaultValue = new ActionPathListValueEventArgs();
        /// <summary>
        /// Store handed in by the caller; every accepted input ends in exactly one UpdateStub call
        /// on it.
        /// </summary>
        private readonly StoreDictionary store;

        public ActivityResolver(string name, AssignerRegularity regularity, int functionIndex, int valueCount, string[] legends, StoreDictionary store)
            : base(name, regularity, functionIndex, valueCount, DisplayAs.DisplayAsString, defaultValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            AddLegends(legends);
            this.store = store;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Any other argument type is logged with its runtime type and ignored, so the store is
            // left untouched.
            var args = e as ActionPathListValueEventArgs;
            if (args == null)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Received ValueEventsArgs of type {0}, need ActionPathListValueEventArgs.", e.GetType());
                return;
            }
            // Stays null for any PathAction outside the three handled cases, and the check below
            // rejects that case.
            var action = default(StoreDictionary.DiskOptions?);
            switch (args.PathAction)
            {
                case ActionPathListValueEventArgs.ValueAction.Replace:
                    action = StoreDictionary.DiskOptions.nameToken;
                    break;
                case ActionPathListValueEventArgs.ValueAction.Add:
                    action = StoreDictionary.DiskOptions.reasonCount;
                    break;
                case ActionPathListValueEventArgs.ValueAction.Remove:
                    action = StoreDictionary.DiskOptions.syncObjectLength;
                    break;
            }
            if (!action.HasValue)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "received unsupported action {0}", args.PathAction);
                return;
            }

            var items = args.PathIds;
            // A close with no paths still reaches the store, with a default regularity and null
            // set; any other action with an empty list is logged and dropped.
            if (action.Value == StoreDictionary.DiskOptions.nameToken && items.Count == 0)
            {
                store.UpdateStub(default(AssignerRegularity), null, StoreDictionary.DiskOptions.nameToken);
                return;
            }
            if (items.Count == 0)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "received action {0} with no paths", args.PathAction);
                return;
            }

            // First() cannot throw here because empty lists have already returned above.
            var regularity = items.First().Regularity;
            // Paths whose regularity differs from the first are dropped and duplicate Regular
            // values collapse, so either case makes the counts differ. Example:
            // (R1,5),(R1,5),(R2,7) gives {5}, so 1 is compared against 3; the mismatch is logged,
            // yet R1 with {5} is still sent to the store.
            var regulars = new HashSet<int>(items.Where(p => p.Regularity == regularity).Select(p => p.Regular));
            if (regulars.Count != items.Count)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Input called with Paths with mismatched regularities.");
            }
            store.UpdateStub(regularity, regulars, action.Value);
        }

        public void CloseSymbol(HashSet<Path> paths)
        {
            // Each Path becomes a PathId built from its Regularity and Regular, listed in the
            // set's enumeration order.
            var args = new PathListValueEventArgs(paths.Select(p => new PathListValueEventArgs.PathId(p.Regularity, p.Regular)).ToList());
            SendToDisplays(args);
        }
    }

}
