/*
 * Turns incoming MIDI timecode into FrameReceived events. Quarter frames and full-frame sysex
 * messages go to a TimecodeFrameBuilder, whose TimecodeReceived event is forwarded unchanged. An
 * MMC locate resets that builder, is decoded on the spot and is raised directly. A locate also
 * stamps the current tick count, and ReceiveQuarterFrame checks it through IsLocateOperation to
 * drop quarter frames that arrive within the hysteresis window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib.MidiTimecode
{
	/// <remarks>
	/// Thread-safety notes:
	/// 
	/// This class is _not_ thread safe because NET has no mechanism for reading from SystemExclusive or Midi messages
	/// other than global event handlers.
	/// </remarks>
	public class MtcHandler : IMidiInterface
	{
		#region Const Members
		/// <summary>
		/// Milliseconds after a locate during which quarter frames are dropped, compared against
		/// Environment.TickCount differences.
		/// </summary>
		private const int LocateOperationReceivedHysteresis = 80;
		#endregion

		#region Fields
		private static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("MtcHandler");

		/// <summary>
		/// Shared by every instance to limit how often malformed-message errors are traced.
		/// </summary>
		private static readonly HotThrottler TheHotThrottler = new HotThrottler(0.05, 1000, 0.5);

		private readonly TimecodeFrameBuilder myTimecodeFrameBuilder;

		/// <summary>
		/// Tick count of the last locate. It is null when none is pending, and it is cleared by the
		/// first quarter frame processed once the window has passed.
		/// </summary>
		[CanBeNull]
		private int? myLocateReceivedTickCount;

		/// <summary>
		/// Limits the "ignoring quarter frame" trace and is reset on each locate.
		/// </summary>
		[NotNull]
		private readonly HotThrottler myLocateReceivedThrottler;

		[CanBeNull]
		private EventHandler<TimecodeAndFrameRateEventArgs> FrameReceivedEventHandler;

		[CanBeNull]
		private MidiHandler myMidiHandler;

		#endregion

		#region Construction
		public MtcHandler()
		{
			myTimecodeFrameBuilder = new TimecodeFrameBuilder();

			myTimecodeFrameBuilder.TimecodeReceived += HandleFullFrameDecoded;
			myLocateReceivedThrottler = new HotThrottler(0.1, 1100, 0.2);
		}
		#endregion

		#region Events
		/// <summary>
		/// Add and remove swap the delegate with Interlocked.CompareExchange and retry if another
		/// thread changed the field between the read and the swap, so no concurrent subscription is
		/// lost.
		/// </summary>
		public event EventHandler<TimecodeAndFrameRateEventArgs> FrameReceived
		{
			add
			{
				// this is threadsafe: see http://msdn.microsoft.com/en-us/library/ms173179.aspx for details
				EventHandler<TimecodeAndFrameRateEventArgs> frameReceiredEvenHandler;
				EventHandler<TimecodeAndFrameRateEventArgs>
					current = FrameReceivedEventHandler,
					combined;
				do
				{
					frameReceiredEvenHandler = current;
					combined = (EventHandler<TimecodeAndFrameRateEventArgs>)Delegate.Combine(frameReceiredEvenHandler, value);
					current = Interlocked.CompareExchange(ref FrameReceivedEventHandler, combined, frameReceiredEvenHandler);
				} while (current != frameReceiredEvenHandler);
			}

			remove
			{
				// this is threadsafe: see http://msdn.microsoft.com/en-us/library/ms173179.aspx for details
				EventHandler<TimecodeAndFrameRateEventArgs> frameReceiredEvenHandler;
				EventHandler<TimecodeAndFrameRateEventArgs>
					current = FrameReceivedEventHandler,
					remaining;
				do
				{
					frameReceiredEvenHandler = current;
					remaining = (EventHandler<TimecodeAndFrameRateEventArgs>)Delegate.Remove(frameReceiredEvenHandler, value);
					current = Interlocked.CompareExchange(ref FrameReceivedEventHandler, remaining, frameReceiredEvenHandler);
				} while (current != frameReceiredEvenHandler);
			}
		}
		#endregion

		#region Properties
		[CanBeNull]
		public MidiHandler MidiHandler
		{
			get
			{
				return myMidiHandler;
			}

			set
			{
				myMidiHandler = value;
			}
		}
		#endregion

		#region IMidiInterface
		/// <summary>
		/// Channel voice messages carry no timecode and are ignored.
		/// </summary>
		public void ReceiveNoteOn(int channel, int note, int velocity)
		{ }

		public void ReceiveNoteOff(int channel, int note, int velocity)
		{ }

		public void ReceiveAfterTouch(int channel, int note, int pressure)
		{ }

		public void ReceiveController(int channel, int controller, int value)
		{ }

		public void ReceiveChannelPressure(int channel, int value)
		{ }

		public void ReceivePitchWheel(int channel, int controller, int value)
		{ }

		public void ReceiveQuarterFrame(byte[] data)
		{
			TheTraceSource.TraceEvent(TraceEventType.Information, 0, "Received QuarterFrame message.");

			// Within the window after a locate, the frame is dropped entirely rather than fed to
			// the builder. The trace is written only when the throttler does not throttle.
			if (IsLocateOperation())
			{
				if (!myLocateReceivedThrottler.ShouldThrottle())
				{
					TheTraceSource.TraceEvent(TraceEventType.Information, 0, "Ignoring quarter frame message after having recently received a locate message.");
				}

				return;
			}

			myLocateReceivedTickCount = null;
			
			myTimecodeFrameBuilder.ProcessQuarterFrame(data);
		}

		public void ReceiveRetransmit(byte[] data)
		{ }

		public void ReceiveRealtimeSystemExclusive(byte[] data)
		{
			// Only messages whose second byte is 0x7f are handled. At least four bytes are needed
			// because the type is read from bytes 2 and 3.
			if (data.Length > 1 && data[1] == 0x7f)
			{
				if (data.Length < 4)
				{
					if (!TheHotThrottler.ShouldThrottle())
					{
						TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Real time system exclusive message has too few bits.");
					}

					return;
				}

				// Device Control, e.g.:
				//             DC     F0 7F <devID> 06 (05, 01..05)
				// Reel Rollover: F0 7F <devID> 01 02 F7
				// Reel ID      : F0 7F <devID> 01 03 <signed integer> F7
				if (data[2] == 0x01)
				{
					if (data[3] == 0x01)
					{
						TheTraceSource.TraceEvent(TraceEventType.Information, 0, "Received full timecode message.");

						const int expectedDataLength = 8;

						if (data.Length != expectedDataLength)
						{
							if (!TheHotThrottler.ShouldThrottle())
							{
								TheTraceSource.TraceEvent(TraceEventType.Error, 0, $"Full frame message length should be {expectedDataLength} but is {data.Length}");
							}

							return;
						}

						// Exactly eight bytes are required, so bytes 4 to 7 are the four time
						// fields passed to the builder.
						myTimecodeFrameBuilder.ProcessFullFrame(data[4], data[5], data[6], data[7]);
					}
				}
				// F0 7F 7F 06 44 .. .. .. F7
				else if (data[3] == 0x44)
				{
					TheTraceSource.TraceEvent(TraceEventType.Information, 0, "Received MMC Locate message.");

					// The builder is reset before any length check, so even a short locate
					// discards partially assembled quarter frames.
					myTimecodeFrameBuilder.Reset();
					
					const int expectedDataLength = 11;

					if (data.Length != expectedDataLength)
					{
						TheTraceSource.TraceEvent(TraceEventType.Information, 0, $"Locate message length should be {expectedDataLength} but is {data.Length}");
					}

					// A length other than 11 is only logged. Ten bytes still suffice because the
					// decode reads no further than byte 9.
					if (data.Length < expectedDataLength - 1)
					{
						return;
					}

					var tr = MidiSelvoRioMessageProcessor.DecodeTimecode(data[6], data[7], data[8], data[9]);

					// Stamping before the event is raised starts the window in which
					// ReceiveQuarterFrame drops frames. For example, a locate at tick 1000 drops a
					// quarter frame at 1050 but processes one at 1080.
					myLocateReceivedTickCount = Environment.TickCount;
					myLocateReceivedThrottler.ResetState();

					SendFrameReceivedEventMessage(tr);
				}
			}
		}

		public void ReceivePriroraSystemExclusive(byte[] data)
		{ }

		public void ReceiveDawSystemExclusive(byte[] data)
		{ }
		#endregion

		#region Methods
		/// <summary>
		/// A negative tick difference is mapped to int.MaxValue, so it counts as outside the
		/// window. A difference of 80 or more also counts as outside.
		/// </summary>
		private bool IsLocateOperation()
		{
			if (!myLocateReceivedTickCount.HasValue)
			{
				return false;
			}

			var tr = Environment.TickCount - myLocateReceivedTickCount.Value;

			if (tr < 0)
			{
				tr = int.MaxValue;
			}

			return (tr < LocateOperationReceivedHysteresis);
		}

		private void HandleFullFrameDecoded(object sender, TimecodeAndFrameRateEventArgs args)
		{
			SendFrameReceivedEventMessage(args);
		}

		private void SendFrameReceivedEventMessage( TimecodeAndFrameRateEventArgs args)
		{
			TheTraceSource.TraceEvent(TraceEventType.Information, 0, "Sending TimecodeAndFrameRateEventArgs (IsPositionalLocate: {0})", args.IsPositionalLocate);
			FrameReceivedEventHandler?.Invoke(this, args);
		}
		#endregion
	}
}
