/*
 * Groups a conflict action enum and a flag set for conflict status, with extension methods that
 * turn each into display text.
 */
using System;

namespace PRIRORA.NetworkTypes.IODevice
{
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
			NoConflicts = 0,

			HasConflict = 1 << 0,
			Resolved = 1 << 1
		}

		public static string DisplayString(this Action action)
		{
			switch (action)
			{
				case Action.None:
					return "no action";
				case Action.Accept:
					return "accept";
				case Action.Reject:
					return "reject";
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		public static string DisplayString(this Status status)
		{
			var hasConflict = status.HasFlag(Status.HasConflict);

			// Resolved is checked before HasConflict. For example, HasConflict | Resolved (value
			// 3) gives "resolved with conflict(s)", while HasConflict alone (1) gives "conflict(s)
			// outstanding".
			if (status.HasFlag(Status.Resolved))
			{
				if (hasConflict)
					return "resolved with conflict(s)";

				return "resolved with no conflict(s)";
			}

			if (hasConflict)
				return "conflict(s) outstanding";

			return "no conflicts";
		}
	}
}
