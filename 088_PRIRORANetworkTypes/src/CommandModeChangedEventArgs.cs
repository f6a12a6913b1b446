/*
 * Event data holding the previous and the new CommandMode.
 */
using System;

namespace PRIRORA.NetworkTypes {
	public class CommandModeChangedEventArgs : EventArgs {
		public CommandMode OldMode { get; set; }
		public CommandMode NewMode { get; set; }
	}
}
