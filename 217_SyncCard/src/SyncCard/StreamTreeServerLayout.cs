using System;

namespace SyncCard
{
	/// <summary>
	/// Event that is fired when an action has been taken that changes the follow mode.
	/// </summary>
	public class StreamTreeServerLayout : EventArgs
	{
		private readonly int value;

		public StreamTreeServerLayout(byte[] data)
		{
			// Only the first byte is used, widened to int, giving 0 to 255.
			value = data[0];
		}

		public int LoadPage
		{
			get { return value; }
		}
	}
}
