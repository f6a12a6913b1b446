/*
 * Receives raw MIDI data. UncheckDirectory traces each message at verbose level, warns on a zero
 * ExitComponent, and otherwise passes the data and its length to the base class's GenerateServer.
 * It hands the message to DeployAspect in every case.
 */
using System.Diagnostics;
using MidiIO;
using PRIRORA.Severity;

namespace SyncCard
{
	/// <summary>
	/// Controls access to the receive MIDI port
	/// </summary>
	public sealed class MethodProviderServerLayout : ToolbarAttributeServerLayout
	{
		public MethodProviderServerLayout(SeverityTraceSource traceSource) : base(1, traceSource)
		{
		}

		internal void UncheckDirectory(LineTreeServerLayout rxMessage)
		{
			// Checking ShouldTrace first skips building the verbose trace when that level is off.
			if (firstPropStoreAndsyncObjectCache.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				firstPropStoreAndsyncObjectCache.TraceEvent(TraceEventType.Verbose, 0, "ProcessMessage: Got new raw MIDI data {0}", rxMessage);
			}
			try
			{
				if (rxMessage.ExitComponent == 0)
				{
					firstPropStoreAndsyncObjectCache.TraceEvent(TraceEventType.Warning, 0, "ProcessMessage: failed to read RX MIDI message \"{0}\" into buffer", rxMessage);
				}
				else
				{
					GenerateServer(rxMessage.UnregisterAspect, (int)rxMessage.ExitComponent);
				}
			}
			finally
			{
				// The finally block makes DeployAspect run even when GenerateServer throws or the
				// message is empty.
				LineTreeServerLayout.DeployAspect(rxMessage);
			}
		}
	}
}
