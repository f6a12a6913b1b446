/*
 * Writes one MIDI message to the hardware. The message bytes are copied into a hardware message
 * obtained from ComponentLayoutPaneSite and sent through the delegate given at construction. The
 * hardware message is then handed back through ClearTextFile in a finally block.
 */
using System;
using System.Diagnostics;
using MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace SyncCard
{
	/// <summary>
	/// Represents a object that write MIDI data to hardware.
	/// </summary>
	internal sealed class IconConverterPaneSite : SelectionList
	{
		#region Fields

		private readonly Func<ComponentLayoutPaneSite, bool> sendMessage;

		#endregion

		#region Constructor and Destructor

		public IconConverterPaneSite(Func<ComponentLayoutPaneSite, bool> sendMessage, SeverityTraceSource traceSource) : base(1, traceSource)
		{
			this.sendMessage = sendMessage;
		}

		#endregion

		#region Public methods

		public void ClearTemplate(MidiMessage message)
		{
			// Public entry point that forwards straight to the protected override.
			UnregisterView(message);
		}

		#endregion

		#region Protected methods

		/// <inheritdoc />
		protected override void UnregisterView(MidiMessage message)
		{
			// Check if the message is missing
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			var hardwareMessage = ComponentLayoutPaneSite.ShowDockingPane(5);
			try
			{
				// The length is cast to byte, so only its low 8 bits are passed; for example, a
				// 300-byte message would pass 44.
				hardwareMessage.UncheckBuilder(message.Message, 0, (byte)message.Message.Length);
				hardwareMessage.SearchPackage();

				// A failed send is only traced as an error; nothing is thrown to the caller.
				if (!sendMessage(hardwareMessage))
				{
					rootAddress.TraceEvent(TraceEventType.Error, 0, "SendMessageToHardware: failed to send {0}", message);
				}
				else
				{
					rootAddress.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", message);
				}
			}
			finally
			{
				ComponentLayoutPaneSite.ClearTextFile(hardwareMessage);
			}
		}

		#endregion
	}
}
