namespace PRIRORA.UtilsLib
{
	internal sealed class PathHelper
	{
		/// <summary>
		/// Starts at 1, so the first value handed out is 1.
		/// </summary>
		private uint sequenceNumber = 1;

		private readonly object locker = new object();

		/// <summary>
		/// Files written go out in SequenceNumber order.
		/// Provides SequenceNumber.
		/// </summary>
		public uint JoinEmulator
		{
			// Each read returns the current value and advances it; the lock makes values unique
			// across threads.
			get
			{
				lock (this.locker)
				{
					return this.sequenceNumber++;
				}
			}
		}
	}
}
