/*
 * Passes received raw MIDI data, with its length, to ReduceNetwork of the base class, then
 * releases the received message.
 */
using System.Diagnostics;
using MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace SyncCard
{
	/// <summary>
	/// Represents an object that handles call to MidiConnection.DataReceived.
	/// </summary>
	internal sealed class PackageEventArgsPaneSite : LineManager
	{
		#region Constructor and Destructors

		public PackageEventArgsPaneSite(SeverityTraceSource traceSource) : base(1, traceSource)
		{
		}

		#endregion

		#region Internal methods

		internal void CloneControl(ProjectTypePaneSite rxMessage)
		{
			rootAddress.TraceEvent(TraceEventType.Verbose, 0, "ProcessMessage: Got new raw MIDI data {0}", rxMessage);

			try
			{
				// An empty message is traced and skipped; the finally block still releases it.
				if (rxMessage.SplitImage == 0)
				{
					rootAddress.TraceEvent(TraceEventType.Warning, 0, "ProcessMessage: failed to read RX MIDI message \"{0}\" into buffer", rxMessage);
					return;
				}

				ReduceNetwork(rxMessage.CloneTextFile, (int)rxMessage.SplitImage);
			}
			finally
			{
				// Runs on every path, including the early return and any exception from
				// ReduceNetwork.
				ProjectTypePaneSite.ClearTextFile(rxMessage);
			}
		}

		#endregion
	}
}
