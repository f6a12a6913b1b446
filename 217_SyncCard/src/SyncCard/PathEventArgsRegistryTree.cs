/*
 * Sends outgoing MidiMessage bytes to hardware. UpdateControl, also reached through the public
 * ListDevice, copies the message bytes into a MenuStreamStubLoader from ListMemory(5). It then
 * finalizes that with SearchComponent, passes it to the sendMessage delegate and traces the
 * outcome.
 */
namespace SyncCard
{
	using MidiIO;
	using PRIRORA.NetworkTypes.MidiLib;
	using PRIRORA.Severity;
	using System;
	using System.Diagnostics;

	public sealed class PathEventArgsRegistryTree : BitmapTableRegistryTree
	{
		private readonly Func<MenuStreamStubLoader, bool> sendMessage;

		public PathEventArgsRegistryTree(Func<MenuStreamStubLoader, bool> sendMessage, SeverityTraceSource traceSource) : base(1, traceSource)
		{
			this.sendMessage = sendMessage;
		}

		public void ListDevice(MidiMessage message)
		{
			this.UpdateControl(message);
		}

		protected override void UpdateControl(MidiMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			MenuStreamStubLoader txMessage = MenuStreamStubLoader.ListMemory(5);
			try
			{
				byte[] data = message.Message;
				// The length is cast to byte, so a message over 255 bytes passes a wrapped count:
				// for example, 300 becomes 44.
				txMessage.InsertConfig(data, 0, (byte)((int)data.Length));
				txMessage.SearchComponent();
				if (!this.sendMessage(txMessage))
				{
					this.filterHandle.TraceEvent(TraceEventType.Error, 0, "SendMessageToHardware: failed to send {0}", new object[] { message });
				}
				else
				{
					this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", new object[] { message });
				}
			}
			finally
			{
				// Released in finally, so the message is returned even when sendMessage throws.
				MenuStreamStubLoader.SplitStub(txMessage);
			}
		}
	}
}
