/*
 * Receives raw messages and feeds their bytes into the QueueTokenRegistryTree base through
 * LoadOptions, skipping empty ones with a warning.
 */
namespace SyncCard
{
	using MidiIO;
	using PRIRORA.Severity;
	using System.Diagnostics;

	public sealed class MenuItemStackRegistryTree : QueueTokenRegistryTree
	{
		public MenuItemStackRegistryTree(SeverityTraceSource traceSource) : base(1, traceSource)
		{
		}

		internal void UnregisterTemplate(FunctionListRegistryTree rxMessage)
		{
			// Checking the switch first avoids building the verbose trace arguments when verbose
			// tracing is off.
			if (this.rootUriAndcancelInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				this.rootUriAndcancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "ProcessMessage: Got new raw MIDI data {0}", new object[] { rxMessage });
			}
			try
			{
				if ((int)rxMessage.CopyNetwork == 0)
				{
					this.rootUriAndcancelInitialized.TraceEvent(TraceEventType.Warning, 0, "ProcessMessage: failed to read RX MIDI message \"{0}\" into buffer", new object[] { rxMessage });
				}
				else
				{
					base.LoadOptions(rxMessage.DeleteSolution, (int)rxMessage.CopyNetwork);
				}
			}
			finally
			{
				// The message is released whether or not LoadOptions throws, so callers must not
				// use rxMessage after this call.
				FunctionListRegistryTree.SplitStub(rxMessage);
			}
		}
	}
}
