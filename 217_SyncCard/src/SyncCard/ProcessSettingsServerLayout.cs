/*
 * Sends MIDI messages to the hardware. AllocateTreeNode forwards to FindMemory, which copies the
 * message bytes into a message from EditorSetServerLayout.ProcessTextFile(5) and calls TestPath
 * before passing it to the send delegate. It traces an error if the delegate returns false and a
 * verbose entry otherwise, then always hands the message to DeployAspect.
 */
using System;
using System.Diagnostics;
using MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace SyncCard
{
	/// <summary>
	/// Brokers access to an MIDI transmit port
	/// </summary>
	public sealed class ProcessSettingsServerLayout : LineDesignerServerLayout
	{
		private readonly Func<EditorSetServerLayout, bool> sendToHardware;


		public ProcessSettingsServerLayout(Func<EditorSetServerLayout, bool> send, SeverityTraceSource traceSource) : base(1, traceSource)
		{
			this.sendToHardware = send;
		}

		/// <summary>
		/// Send a message to the output port
		/// </summary>
		/// <param name="message">The MIDI message to send</param>
		public void AllocateTreeNode(MidiMessage message)
		{
			FindMemory(message);
		}

		protected override void FindMemory(MidiMessage message)
		{
			// The null check runs before a message is obtained, so a null argument leaves nothing
			// to release.
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			var txMessage = EditorSetServerLayout.ProcessTextFile(5);
			try
			{
				txMessage.FindStore(message.Message, 0, (byte)message.Message.Length);
				txMessage.TestPath();
				if (!sendToHardware(txMessage))
				{
					rootTimer.TraceEvent(TraceEventType.Error, 0, "SendMessageToHardware: failed to send {0}", message);
				}
				else
				{
					rootTimer.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", message);
				}
			}
			finally
			{
				// The finally block makes DeployAspect run even when FindStore, TestPath or the
				// delegate throws.
				EditorSetServerLayout.DeployAspect(txMessage);
			}
		}
	}
}
