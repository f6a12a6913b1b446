/*
 * Defines the conflict action and status enums and their display strings. Status is a Flags enum,
 * and its DisplayString tests HasConflict and Resolved separately, so the combined value 3
 * (HasConflict | Resolved) reads "resolved with conflict(s)". The Action DisplayString throws for
 * any value outside its three members.
 */
namespace PRIRORA.NetworkTypes.IODevice
{
    using System;

    public static class Conflict
    {
        public enum Action
        {
            None,
            Accept,
            Reject
        }
        
        [Flags]
        public enum Status
        {
            /// <summary>
            /// The implicit values are NoConflicts 0, HasConflict 1 and Resolved 2. HasFlag of 0 is
            /// always true, so DisplayString tests only the two nonzero members.
            /// </summary>
            NoConflicts,
            HasConflict,
            Resolved
        }

        public static string DisplayString(this Action action) {
            switch (action) {
                case (Action.None):
                    return "no action";
                case (Action.Accept):
                    return "accept";
                case (Action.Reject):
                    return "reject";
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        public static string DisplayString(this Status status) {
            bool hasConflict = status.HasFlag(Status.HasConflict);
            bool resolved = status.HasFlag(Status.Resolved);
            if (resolved) {
                return !hasConflict ? "resolved with no conflict(s)" : "resolved with conflict(s)";
            }
            return !hasConflict ? "no conflicts" : "conflict(s) outstanding";
        }
    }
}
