/*
 * Event arguments reporting a command mode change, holding both the previous mode and the new one.
 */
using System;

namespace PRIRORA.NetworkTypes.DirectData
{
	public class CommandModeChangedEventArgs : EventArgs
	{
		public CommandModeChangedEventArgs()
		{
		}

		public CommandMode OldMode { get; set; }

		public CommandMode NewMode { get; set; }
	}
}
