using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;

namespace Project
{
	// Class to handle communications regarding the Client
	public class StubOptions
	{
		// Logging
		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("ClientCommsHandler", true);

		private readonly IProjectClient client;

		private readonly ContextTable commsChannel;

		public StubOptions(IProjectClient client, ContextTable commsChannel)
		{
			// Store details
			this.client = client;
			this.commsChannel = commsChannel;

			// Client state changes
			this.client.StateChanged += ClientOnStateChanged;

			// Data received
			this.commsChannel.sessionCache += CommsChannelOnDataReceive;
			// Communications State Change
			this.commsChannel.uriHandle += CommsChannelOnCommsStateChange;
		}

		// Client state changes
		private void ClientOnStateChanged(object sender, EventArgs e)
		{
			// Sends the ready status only if the client is ready and the channel is already in the activeFont state;
			// otherwise it is sent when the channel reaches that state.
			if (commsChannel.ClearPlugin == AspectSerializer.activeFont && this.client.ReadyForLoadOrSave)
			{
				// Send Client State
				commsChannel.SortVector(new ClientStatusEventArgs {State = ClientState.ReadyForLoadOrSave});
			}
		}

		// Communications channel state changes
		private void CommsChannelOnCommsStateChange(object sender, EventArgs e)
		{
			var state = e as AssistantSet;
			if (null != state)
			{
				Log.TraceEvent(TraceEventType.Information, 0, 
				                              "CommsChannelOnCommsStateChange {0}", 
				                              state.ChannelState);
				if (state.ChannelState == AspectSerializer.activeFont)
				{
					if (this.client.ReadyForLoadOrSave)
					{
						// Send Client State
						commsChannel.SortVector(new ClientStatusEventArgs {State = ClientState.ReadyForLoadOrSave});
					}
				}
				else if ((int)state.ChannelState == 0)
				{
					// Communications error - go to Idle and wait for a repair
					this.client.NotifyCommandModeChange(CommandMode.Idle);
				}
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0,
				                               "CommsChannelOnCommsStateChange bad arg type {0}", e.GetType());
				// Args of the wrong type are logged and ignored.
				return;
			}
		}

		// Data has been received
		private void CommsChannelOnDataReceive(object sender, EventArgs e)
		{
			var request = e as ClientWorkRequestEventArgs;
			if (null == request)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
				                         "CommsChannelOnDataReceive: Bad Request");
				// Trace that we had a bad data packet
				return;
			}

			// If we have a priority
			ThreadPriority? originalPriority = null;

			// The priority is raised only on request and restored in finally, so a pooled thread
			// never keeps it if Execute throws.
			if (request.Priority != null)
			{
				// Store original thread priority
				originalPriority = Thread.CurrentThread.Priority;
				// Change thread priority
				Thread.CurrentThread.Priority = request.Priority.Value;
				Log.TraceEvent(TraceEventType.Information, 0, 
				                               "CommsChannelOnDataReceive: Change priority to {0} (ARGS {1})", 
				                               request.Priority.Value,
				                               request);
			}
			try
			{
				request.Execute(client);
			}
			finally
			{
				if (originalPriority != null)
				{
					// Put original thread priority back
					Thread.CurrentThread.Priority = originalPriority.Value;
					Log.TraceEvent(TraceEventType.Information, 0, 
					                               "CommsChannelOnDataReceive: Restore priority (ARGS {0})", 
					                               request);
				}
			}

			// The request goes back to the channel only after a normal return; if Execute throws,
			// nothing is returned.
			ReturnRequest(request);
		}

		private void ReturnRequest(EventArgs request)
		{
			try
			{
				// Send failures are logged and swallowed so the receive handler never throws.
				commsChannel.SortVector(request);
			}
			catch (Exception ex)
			{
				Log.TraceEvent(TraceEventType.Error, 0, 
				                               "Exception when returning Request {0}" , ex);
			}
		}
	}
}
