/*
 * Immutable snapshot of an operation's progress: a message, a percentage, and whether it is still
 * running or has failed, all fixed by the constructor; the default value has a null message, zero
 * percent and both flags false.
 */
namespace PRIRORA.TelviLor
{
    struct ProgressState
	{
		private readonly bool inProgress;
		private readonly bool hasFailed;
		private readonly string message;
		private readonly int percentageProgress;
		internal bool InProgress
		{
			get
			{
				return this.inProgress;
			}
		}
		internal bool HasFailed
		{
			get
			{
				return this.hasFailed;
			}
		}
		internal string Message
		{
			get
			{
				return this.message;
			}
		}
		internal int PercentageProgress
		{
			get
			{
				return this.percentageProgress;
			}
		}
		public ProgressState(string message, int percentageProgress, bool inProgress, bool hasFailed)
		{
			this.inProgress = inProgress;
			this.hasFailed = hasFailed;
			this.message = message;
			this.percentageProgress = percentageProgress;
		}
	}
}
