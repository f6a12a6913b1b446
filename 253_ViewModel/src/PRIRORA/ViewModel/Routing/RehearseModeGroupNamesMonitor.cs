/*
 * Keeps a process-wide cache of the names of eight rehearse mode groups, numbered 1 to 8, fed by
 * controls bound to the audio server. The static constructor binds one event control per group,
 * and its display changes land in the handler. The handler stores the text under the control's
 * index and raises RehearseModeGroupNameChanged. Readers call GetRehearseModeGroupName, which
 * reads the cache under the same lock the handler writes under and can shorten the result.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ViewModel.Routing
{
    public static class RehearseModeGroupNamesMonitor
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(RehearseModeGroupNamesMonitor), System.Diagnostics.SourceLevels.Information);

        public const int StandardCompactLength = 12;

        private const int GroupCount = 8;
        /// <summary>
        /// Keyed by group number 1 to 8; a group is absent until its first name arrives, and both
        /// reads and writes go through _syncObject.
        /// </summary>
        private static Dictionary<int, string> _groupNames = new Dictionary<int, string>(GroupCount);
        private static object _syncObject = new object();


        public static event EventHandler<EventArgs> RehearseModeGroupNameChanged;


        static RehearseModeGroupNamesMonitor()
        {
            for (int i = 1; i <= GroupCount; ++i)
            {
                var eventControl = new EventAssignerControl("GroupRehearseModeNameControl", AssignerRegularity.PerConsole, 0, i);
                eventControl.DisplayChanged += RehearseModeGroupNameChangedEventHandler;

                // Each group binds to its own function id; for i = 3 the id name is
                // "Group3RehearseModeName".
                var nameControlId = new NetworkFunctionId(
                    $"Group{i}RehearseModeName",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.AudioServer);

                Assigner.TheAssigner.AssignById(eventControl, nameControlId);
            }
        }

        private static void RaiseRehearseModeGroupNameChanged()
        {
            // The sender is null because the class is static, so subscribers get no group number
            // and must re-read the names they need.
            RehearseModeGroupNameChanged?.Invoke(null, EventArgs.Empty);
        }


        public static string GetRehearseModeGroupName(int group, int? maxLength = null)
        {
            PriroraAssert.Assert(group >= 1 && group <= GroupCount, $"Rehearse Mode Group not in range from 1 to {GroupCount}");

            var groupName = default(string);
            lock (_syncObject)
            {
                groupName = _groupNames.TryGetValueOrDefault(group);
            }
            // A name that has not arrived comes back as an empty string rather than null and is
            // not compacted; when maxLength is set, a stored name goes through Compact in
            // RemoveVowels mode.
            if (groupName != null)
            {
                if (maxLength.HasValue)
                {
                    groupName = groupName.Compact(CompactMode.RemoveVowels, maxLength.Value);
                }
            }
            else
            {
                groupName = string.Empty;
            }
            return groupName;
        }


        private static void RehearseModeGroupNameChangedEventHandler(object sender, ValueEventArgs args)
        {
            var textArgs = args as TextValueEventArgs;
            if (textArgs == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{nameof(RehearseModeGroupNameChangedEventHandler)} received args of type {args.GetType()}, expected {nameof(TextValueEventArgs)}.");
                return;
            }

            var eventControl = sender as EventAssignerControl;
            if (eventControl == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{nameof(RehearseModeGroupNameChangedEventHandler)} received sender of type {sender.GetType()}, expected {nameof(EventAssignerControl)}.");
                return;
            }

            // The group number comes from the control's Index, so a control whose index is outside
            // 1 to 8 is logged and its name dropped.
            var group = eventControl.Index;
            if (!IsValidGroup(group))
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{nameof(RehearseModeGroupNameChangedEventHandler)} received invalid group number {group}.");
                return;
            }

            lock (_syncObject)
            {
                _groupNames[group] = textArgs.TxtValue;
            }

            // Raised after the lock is released, so handlers that call GetRehearseModeGroupName do
            // not run while the lock is held.
            RaiseRehearseModeGroupNameChanged();
        }

        private static bool IsValidGroup(int group)
        {
            return group >= 1 && group <= GroupCount; // Range for diplay group number.
        }

    }
}
