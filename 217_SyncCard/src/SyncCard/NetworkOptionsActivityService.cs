/*
 * Runs a serial link to a sync card over an FTDI USB device. Open sets the baud rate, flow control
 * and receive-character notification, then starts a background receiver thread. Send limits output
 * to 64 bytes per 10 ms, and DeleteReference pairs a send with a bounded wait for one reply code.
 * The receiver thread builds frames of STX, type, length, payload and checksum in a 256-byte
 * circular buffer. It resynchronises by dropping bytes, or by inserting a lost STX or length byte
 * when the checksum confirms it. HandleRxMessage passes each frame to the waiting request through
 * reply fields guarded by replyStateLock, or to a handler registered for its code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.FtdiComms;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using FTDI = FTD2XX_NET.FTDI;

namespace SyncCard
{
	/// <summary>
	/// Every device call goes through FtdiDriver while FtdiLock is held, so the receiver thread and
	/// callers of Open never touch the FTDI handle at the same time.
	/// </summary>
	internal sealed class NetworkOptionsActivityService : PRIRORA.SerialFramework.Connection
	{
		#region Fields and Events

		/// <summary>
		/// Held for a whole request/reply exchange in DeleteReference, so only one reply code can
		/// be awaited at a time.
		/// </summary>
		private readonly object sendLock = new object();

		/// <summary>
		/// The receiver thread sets this once it has stored the awaited reply in replyMessage;
		/// DeleteReference waits on it for up to replyTimeout.
		/// </summary>
		private readonly EventWaitHandle replyEvent = new AutoResetEvent( false );

		/// <summary>
		/// Starts signalled and serves as a mutex over waitReplyCode and replyMessage. It is a wait
		/// handle rather than a lock statement because WaitHandle.SignalAndWait must release it and
		/// begin the reply wait in one atomic step.
		/// </summary>
		private readonly EventWaitHandle replyStateLock = new AutoResetEvent( true );

		/// <summary>
		/// Called on the receiver thread with a message whose code it was registered for; the
		/// dispatch code does not return that message to the pool afterwards.
		/// </summary>
		public delegate void StreamManagerActivityService( SyncCardRxMessage rxMessage );


		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource( "SyncCardConnection", SourceLevels.Warning );

		private const int replyTimeout = 1000;

		/// <summary>
		/// Maps a received message code to its handler; a code can hold only one entry because
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		private readonly Dictionary< byte, StreamManagerActivityService> rxMessageHandlers = new Dictionary< byte, StreamManagerActivityService>();

		/// <summary>
		/// Holds the reply code DeleteReference is waiting for, or null when no reply is expected;
		/// it is read and written only while replyStateLock is held.
		/// </summary>
		private uint? waitReplyCode;

		/// <summary>
		/// Set by HandleRxMessage when the awaited code arrives and cleared by DeleteReference's
		/// finally block; the message object itself passes to the caller.
		/// </summary>
		private SyncCardRxMessage replyMessage;

		private Thread rxThread;

		/// <summary>
		/// Signalled by the FTDI driver when receive characters arrive; it is created once and
		/// reused across reopens.
		/// </summary>
		private AutoResetEvent rxDataEvent;


		/// <summary>
		/// While true, received messages that are not the awaited reply are logged as errors and
		/// returned to the pool instead of reaching handlers.
		/// </summary>
		private bool firmwareUpdateMode;

		/// <summary>
		/// Each attempts counter counts entries into one recovery routine, and the matching
		/// failures counter counts the calls that returned false; Show prints them.
		/// </summary>
		private int missingStxAttempts;

		private int missingStxFailures;

		private int missingFixedLengthAttempts;

		private int missingFixedLengthFailures;

		private int missingVariableLengthAttempts;

		private int missingVariableLengthFailures;

		/// <summary>
		/// A first-chance error is the first failed check of a frame, which starts recovery; a
		/// second-chance error is a failed recheck after recovery claimed success.
		/// </summary>
		private int validHeaderFirstChanceErrors;

		private int validHeaderSecondChanceErrors;

		private int createMessageFirstChanceErrors;

		private int createMessageSecondChanceErrors;

		/// <summary>
		/// intervalByteCount and intervalStart form Send's throttle: the bytes sent since
		/// intervalStart, a TickCount value in milliseconds.
		/// </summary>
		private int intervalByteCount;

		private int intervalStart;

		/// <summary>
		/// Armed by RegisterNetwork and consumed by the next GetBytesAvailable call, which then
		/// reports a failure and closes the connection.
		/// </summary>
		private bool simulateReadError;

		private const int sendInterval = 10;

		private const int maxSendLength = 64;

		private bool warnOnUnhandledMessage;

		#endregion Fields and Events

		#region Constructors and Initialisation

		public NetworkOptionsActivityService( string name )
			: base( name, new FtdiCommsDriver() )
		{
			// The thread is created here but started only in Open.
			this.rxThread = new Thread( this.ReceiverThread ) { IsBackground = true, Name = "Sync Card Rx Thread" };
			ThreadManager.Add( this.rxThread );
		}

		#endregion Constructors and Initialisation

		#region Properties

		/// <summary>
		/// Null if the base connection was given a driver of a different type; every member below
		/// dereferences it without checking.
		/// </summary>
		private FtdiCommsDriver FtdiDriver => CommsDriver as FtdiCommsDriver;


		public bool WarnOnUnhandledMessage
		{
			set { this.warnOnUnhandledMessage = value; }
			get { return this.warnOnUnhandledMessage; }
		}

		#endregion Properties

		#region Other Methods and Functions

		public override void Show( string preamble )
		{
			base.Show( preamble );
			FTDI ftdiDevice = FtdiDriver.FtdiDevice;
			Console.WriteLine( "{0}FTDI device: {1}", preamble, ftdiDevice?.ToString() ?? "Null" );
			Console.WriteLine( "{0}Firmware update mode: {1}", preamble, this.firmwareUpdateMode );
			Console.WriteLine( "{0}Wait reply message code: {1}", preamble,
				this.waitReplyCode.HasValue
					? string.Format( "{0:X2}", this.waitReplyCode )
					: "No reply is being waited for" );
			Console.WriteLine( "{0}Missing STX recovery attempts: {1}", preamble, this.missingStxAttempts );
			Console.WriteLine( "{0}Missing STX recovery failures: {1}", preamble, this.missingStxFailures );
			Console.WriteLine( "{0}Missing fixed length recovery attempts: {1}", preamble,
				this.missingFixedLengthAttempts );
			Console.WriteLine( "{0}Missing fixed length recovery failures: {1}", preamble,
				this.missingFixedLengthFailures );
			Console.WriteLine( "{0}Missing variable length recovery attempts: {1}", preamble,
				this.missingVariableLengthAttempts );
			Console.WriteLine( "{0}Missing variable length recovery failures: {1}", preamble,
				this.missingVariableLengthFailures );
			Console.WriteLine( "{0}Valid header first chance errors: {1}", preamble,
				this.validHeaderFirstChanceErrors );
			Console.WriteLine( "{0}Valid header second chance errors: {1}", preamble,
				this.validHeaderSecondChanceErrors );
			Console.WriteLine( "{0}Create message first chance errors: {1}", preamble,
				this.createMessageFirstChanceErrors );
			Console.WriteLine( "{0}create message second chance errors: {1}", preamble,
				this.createMessageSecondChanceErrors );
			Console.WriteLine( "{0}Message handlers:", preamble );
			foreach (KeyValuePair< byte, StreamManagerActivityService> nextInfo in this.rxMessageHandlers)
			{
				Console.WriteLine( "{0}  Message Code: {1:X} Handler: {2}", preamble, nextInfo.Key,
					nextInfo.Value.Method );
			}
		}

		/// <summary>
		/// Registers the handler for one message code. A second registration for the same code
		/// throws from Dictionary.Add, and handlers run on the receiver thread.
		/// </summary>
		public void DisconnectSolution( byte code, StreamManagerActivityService handler )
		{
			trace.TraceEvent( TraceEventType.Verbose, 0,
				"AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, code );
			this.rxMessageHandlers.Add( code, handler );
		}

		/// <summary>
		/// Arms one simulated read failure. The receiver's next byte-count poll closes the
		/// connection, and its read loop then ends.
		/// </summary>
		public void RegisterNetwork()
		{
			this.simulateReadError = true;
		}

		/// <summary>
		/// Enters firmware update mode; only replies awaited by DeleteReference are delivered until
		/// InsertVector clears it.
		/// </summary>
		public void AllocateTemplate()
		{
			this.firmwareUpdateMode = true;
		}

		public void InsertVector()
		{
			this.firmwareUpdateMode = false;
		}

		/// <summary>
		/// Reports whether firmware update mode is on.
		/// </summary>
		public bool DisconnectPath => this.firmwareUpdateMode;

		/// <summary>
		/// Opens the device and configures it under FtdiLock. It returns false if any step fails
		/// and drops the device on failure.
		/// </summary>
		public override bool Open()
		{
			lock (FtdiDriver.FtdiLock)
			{
				if (!base.Open())
				{
					trace.TraceEvent( TraceEventType.Error, 0, "Open: Open failed." );
					return false;
				}

				try
				{
					FTDI.FT_STATUS ftStatus = FtdiDriver.FtdiDevice.SetBaudRate( 115200 );
					if (ftStatus != FTDI.FT_STATUS.FT_OK)
					{
						trace.TraceEvent( TraceEventType.Error, 0,
							"Open: Failed to set Baud rate: " + ftStatus );

						FtdiDriver.DropFtdiDevice();
						return false;
					}

					// Selects RTS/CTS hardware flow control; 0x11 and 0x13 are the XON and XOFF
					// character arguments the call takes.
					ftStatus = FtdiDriver.FtdiDevice
						.SetFlowControl( FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13 );
					if (ftStatus != FTDI.FT_STATUS.FT_OK)
					{
						trace.TraceEvent( TraceEventType.Error, 0,
							"Open: Failed to set flow control: " + ftStatus );
						FtdiDriver.DropFtdiDevice();
						return false;
					}

					if (this.rxDataEvent == null)
					{
						this.rxDataEvent = new AutoResetEvent( false );
					}
					ftStatus = FtdiDriver.FtdiDevice
						.SetEventNotification( FTDI.FT_EVENTS.FT_EVENT_RXCHAR, this.rxDataEvent );
					// A failure here is only logged, and Open still continues and can return true.
					if (ftStatus != FTDI.FT_STATUS.FT_OK)
					{
						trace.TraceEvent( TraceEventType.Error, 0,
							"Open: SetEventNotification returned status {0}", ftStatus );
					}

					// A .NET Thread cannot be started twice, so a stopped receiver from an earlier
					// open is replaced. A thread that was never started, such as the one made by
					// the constructor, is started as it is.
					if (this.rxThread.IsAlive == false)
					{
						if ((this.rxThread.ThreadState & System.Threading.ThreadState.Stopped) != 0)
						{
							this.rxThread = new Thread( this.ReceiverThread ) { IsBackground = true, Name = "Sync Card Rx Thread" };
							ThreadManager.Add( this.rxThread );
						}

						this.rxThread.Start();
					}
				}
				catch (Exception ex)
				{
					trace.TraceEvent( TraceEventType.Error, 0, "Open: Exception: " + ex.Message );

					// Rethrows when the process is configured to let unhandled exceptions
					// terminate it; otherwise the device is dropped and the failure returned.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}

					FtdiDriver.DropFtdiDevice();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Throttles before handing the message to the base Send. For example, with 40 bytes
		/// already sent in the current interval, a 30-byte message makes 70, which exceeds 64. The
		/// caller then sleeps for the rest of the 10 ms window, at most 10 ms, and the count
		/// becomes 70.
		/// </summary>
		public override bool Send( PRIRORA.SerialFramework.TxMessage txMessage )
		{
			// Any message which is too long will be rejected. The caller must take responsibility to break up the message into smaller portions.
			const int max = 64;

			if (txMessage.Length > max)
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					string.Format( "Send: Message too large for buffer: {0}", txMessage ) );

				return false;
			}

			// If chars within an interval exceed [max], block until the interval is complete
			// We transmit 64 bytes every 10 milliseconds
			// This limits us to just over 50kbps which is safe at 115.2kbps
			if (Environment.TickCount >= this.intervalStart + 10)
			{
				// start a new interval
				this.intervalStart = Environment.TickCount;
				this.intervalByteCount = 0;
			}

			if ((this.intervalByteCount + txMessage.Length) > max)
			{
				// intervalStart is not reset after the sleep; the next call sees the expired
				// interval and starts a new count from zero.
				int sleepTicks = this.intervalStart + 10 - Environment.TickCount;

				if (sleepTicks > 0)
				{
					// block the caller until the interval is complete
					Thread.Sleep( Math.Min( sleepTicks, 10 ) );
				}
			}

			// update count
			this.intervalByteCount += txMessage.Length;
			return base.Send( txMessage );
		}

		/// <summary>
		/// Sends the message and waits for reply code 0xff. It returns true only when a reply
		/// arrives whose first payload byte is 0; a null reply compares as not equal, giving false.
		/// </summary>
		public bool QuoteContext( SyncCardTxMessage txMessage )
		{
			return DeleteReference( txMessage, 0xff )?.PayloadBuffer[0] == 0;
		}

		/// <summary>
		/// Returns the reply with the given code, or null when the link is closed, the send fails,
		/// the wait times out or an exception occurs. The caller takes over the returned message.
		/// </summary>
		public SyncCardRxMessage DeleteReference( SyncCardTxMessage txMessage, byte replyCode )
		{
			if (!ConnectionOpen())
			{
				return null;
			}

			try
			{
				// The order matters: sendLock serialises requests, and replyStateLock is taken
				// before waitReplyCode is set. The receiver therefore cannot match a reply against
				// a half-set state.
				lock (this.sendLock)
				{
					try
					{
						this.replyStateLock.WaitOne();

						this.waitReplyCode = replyCode;

						trace.TraceEvent( TraceEventType.Verbose, 0,
							"SendMessageWaitReply: Sending message {0}", txMessage );

						// Clears a signal left over from an earlier exchange, so the wait below
						// ends only for this request's reply.
						this.replyEvent.Reset();
						if (!Send( txMessage ))
						{
							trace.TraceEvent( TraceEventType.Error, 0,
								"SendMessageWaitReply: Unable to send message" );

							return null;
						}

						trace.TraceEvent( TraceEventType.Verbose, 0,
							"SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode );

						// Releases replyStateLock and starts waiting on replyEvent in one step, so
						// a reply handled between the two actions cannot be missed; the wait lasts
						// up to replyTimeout, 1000 ms.
						bool replied = WaitHandle.SignalAndWait( this.replyStateLock, this.replyEvent, replyTimeout, false );
						// The lock is taken back so the shared reply fields are read and cleared under it.
						this.replyStateLock.WaitOne();
						// Checking replyMessage as well catches a reply stored after the timeout
						// but before the lock was retaken.
						if (replied || this.replyMessage != null)
						{
							// HandleRxMessage stores only a message whose code matches, so this
							// branch needs a stored reply whose code differs from replyCode. Such
							// a message is returned to the pool.
							if (this.replyMessage.Code != replyCode)
							{
								trace.TraceEvent( TraceEventType.Error, 0,
									"SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
									this.replyMessage, replyCode, this.replyMessage.Code );

								Console.WriteLine( "{0}", Environment.StackTrace );

								SyncCardRxMessage.Return( this.replyMessage );
								return null;
							}

							trace.TraceEvent( TraceEventType.Verbose, 0,
								"SendMessageWaitReply: Got return message {0}", this.replyMessage );
							return this.replyMessage;
						}

						trace.TraceEvent( TraceEventType.Error, 0,
							"SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode );
					}
					finally
					{
						// Runs on every path, including early returns. It clears the shared reply
						// fields and releases replyStateLock so that the receiver thread and later
						// requests can proceed.
						this.replyMessage = null;
						this.waitReplyCode = null;
						this.replyStateLock.Set();
					}
				}

				return null;
			}
			catch (Exception e)
			{
				// The connection is closed only if it is still open; an exception after the link
				// has already closed just returns null.
				if (ConnectionOpen())
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"SendMessageWaitReply: Send to Sync Card failed: " + e.Message );
					Close();

					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Polls the receive queue length under FtdiLock. A driver error or an armed simulated
		/// error closes the connection and returns false, which in turn stops the receive loop.
		/// </summary>
		private bool GetBytesAvailable( out uint bytesAvailable )
		{
			bytesAvailable = 0;
			FTDI.FT_STATUS ftStatus;
			lock (FtdiDriver.FtdiLock)
			{
				if (!ConnectionOpen())
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed." );
					return false;
				}
				ftStatus = FtdiDriver.FtdiDevice.GetRxBytesAvailable( ref bytesAvailable );
			}

			if (ftStatus != FTDI.FT_STATUS.FT_OK || this.simulateReadError)
			{
				if (this.simulateReadError)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"GetBytesAvailable: This is a simulated TestClose error:" );
					this.simulateReadError = false;
				}

				trace.TraceEvent( TraceEventType.Error, 0,
					"GetBytesAvailable: Failed to get number of bytes available to read (error " + ftStatus + ")" );
				Close();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads up to count bytes under FtdiLock; bytesRead reports how many the driver actually
		/// delivered.
		/// </summary>
		private bool ReadBytes( byte[] buffer, uint count, out uint bytesRead )
		{
			bytesRead = 0;
			FTDI.FT_STATUS ftStatus;
			lock (FtdiDriver.FtdiLock)
			{
				if (!ConnectionOpen())
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"ReadBytes: Failed to read data as the connection has closed." );
					return false;
				}
				ftStatus = FtdiDriver.FtdiDevice.Read( buffer, count, ref bytesRead );
			}

			if (ftStatus != FTDI.FT_STATUS.FT_OK)
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"ReadBytes: Failed to read data (error " + ftStatus + ")" );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blocks until at least count bytes are queued, then reads exactly that many. The wait on
		/// rxDataEvent has no timeout, so this returns only on data arrival or on a failed poll.
		/// </summary>
		private bool ReadExactBytes( byte[] buffer, uint count )
		{
			uint bytesAvailable = 0;
			while (bytesAvailable < count)
			{
				if (!GetBytesAvailable( out bytesAvailable ))
				{
					return false;
				}

				if (bytesAvailable < count)
				{
					this.rxDataEvent.WaitOne();
				}
			}

			if (!ReadBytes( buffer, count, out uint bytesRead ))
			{
				return false;
			}

			// A short read counts as failure, because callers advance their indexes by count.
			if (bytesRead != count)
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"ReadBytes: Asked for {0} but got {1}", count, bytesRead );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends count bytes at wrIndex and wraps at 256. count must not exceed 256, the size of
		/// the scratch array.
		/// </summary>
		private bool ReadIntoCircularBuffer( byte[] circularBuffer, ref uint wrIndex, uint count )
		{
			byte[] bufferPattern = new byte[256];
			if (!ReadExactBytes( bufferPattern, count ))
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"ReadBytesAndWriteToCircularBuffer: Failed to read bytes." );
				return false;
			}

			// Each byte advances wrIndex modulo 256, so writes past slot 255 wrap to slot 0.
			for (uint next = 0; next < count; next++)
			{
				circularBuffer[wrIndex] = bufferPattern[next];
				IncrementIndex( ref wrIndex, 256 );
			}

			return true;
		}

		/// <summary>
		/// Copies count bytes starting at rdIndex and wraps at 256. rdIndex is passed by value, so
		/// the caller's read position does not move.
		/// </summary>
		private void CopyFromCircularBuffer( byte[] circularBuffer, uint rdIndex, byte[] destination,
			uint count
		)
		{
			for (int bytes = 0; bytes < (long)count; bytes++)
			{
				destination[bytes] = circularBuffer[rdIndex];
				IncrementIndex( ref rdIndex, 256 );
			}
		}

		/// <summary>
		/// Checks the three header bytes at rdIndex: STX (2), a valid message type, and a length
		/// valid for that type. quiet suppresses logging on first-chance checks so that only
		/// failures after recovery are logged.
		/// </summary>
		private bool ValidHeaderInCircularBuffer( byte[] circularBuffer, uint rdIndex, out uint length,
			bool quiet = false )
		{
			length = 0;

			if (circularBuffer[rdIndex] != 2)
			{
				if (!quiet)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).",
						circularBuffer[rdIndex] );
				}

				return false;
			}

			IncrementIndex( ref rdIndex, 256 );

			byte messageType = circularBuffer[rdIndex];
			if (SyncCardMessageCodes.ValidRxMessageType( messageType ) == false)
			{
				if (!quiet)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageType );
				}

				return false;
			}

			IncrementIndex( ref rdIndex, 256 );

			// length is set before the count check, so on failure the out value can hold a length
			// that is invalid for the type.
			length = circularBuffer[rdIndex];
			if (SyncCardMessageCodes.ValidRxMessageDataCount( messageType, circularBuffer[rdIndex] ) == false)
			{
				if (!quiet)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}",
						length, messageType );
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Create message from circular buffer, if not possible returns false.
		/// </summary>
		private bool CreateMessageFromCircularBuffer( byte[] circularBuffer, uint rdIndex,
			out SyncCardRxMessage message,
			bool quiet = false )
		{
			// Copies the 3-byte header and then the payload plus one trailing checksum byte,
			// wrapping around the buffer end. A message that fails CheckCrc is handed back with
			// Return and comes out as null.
			message = SyncCardRxMessage.Allocate();
			CopyFromCircularBuffer( circularBuffer, rdIndex, message.HeaderBuffer,
				3 );
			AdvanceIndex( ref rdIndex, 3, 256 );
			CopyFromCircularBuffer( circularBuffer, rdIndex, message.PayloadBuffer,
				message.PayloadLength + 1u );

			byte calculatedCrc, dataCrc;
			if (!message.CheckCrc( out calculatedCrc, out dataCrc ))
			{
				if (!quiet)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). " +
						"Message type {2:x2} length {3:x2}", calculatedCrc, dataCrc, message.Code, message.PayloadLength );
				}

				SyncCardRxMessage.Return( message );
				message = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs on the receiver thread under replyStateLock. An awaited reply is handed to
		/// DeleteReference; any other message goes to its handler or back to the pool.
		/// </summary>
		private void HandleRxMessage( SyncCardRxMessage rxMessage )
		{
			try
			{
				this.replyStateLock.WaitOne();

				// Clearing waitReplyCode here makes sure a second message with the same code,
				// arriving before DeleteReference wakes, is not taken as the reply.
				if (this.waitReplyCode != null && rxMessage.Code == this.waitReplyCode)
				{
					this.waitReplyCode = null;
					this.replyMessage = rxMessage;
					this.replyEvent.Set();
					return;
				}

				if (this.firmwareUpdateMode == false)
				{
					// Code 0x90 is excluded only from verbose tracing; it is dispatched like any
					// other code.
					if (rxMessage.Code != 0x90)
					{
						trace.TraceEvent( TraceEventType.Verbose, 0,
							"HandleRxMessage: Handle message {0}", rxMessage );
					}

					if (this.rxMessageHandlers.ContainsKey( rxMessage.Code ))
					{
						StreamManagerActivityService method = this.rxMessageHandlers[rxMessage.Code];
						if (method != null)
						{
							try
							{
								// replyStateLock is still held while the handler runs, so a
								// handler that calls DeleteReference on this thread would block on
								// that lock.
								method( rxMessage );
							}
							catch (Exception e)
							{
								trace.TraceEvent( TraceEventType.Error, 0,
									"HandleRxMessage: Handler failed with {0}", e );

								if (ProcessUtil.UnhandledExceptionsTerminateProcess)
								{
									throw;
								}
							}
						}
					}
					else
					{
						if (this.WarnOnUnhandledMessage)
						{
							trace.TraceEvent( TraceEventType.Warning, 0,
								"HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code );
						}

						// A message with no registered handler is returned to the pool
						// immediately.
						SyncCardRxMessage.Return( rxMessage );
					}
				}
				else
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update",
						rxMessage.Code );

					SyncCardRxMessage.Return( rxMessage );
				}
			}
			finally
			{
				// Released on every path, including when a handler exception is rethrown.
				this.replyStateLock.Set();
			}
		}

		/// <summary>
		/// Reads frames until shutdown begins or a read fails. wrIndex and rdIndex are positions in
		/// the 256-byte ring, and circularBufferAvailable counts the unread bytes between them. A
		/// frame is 3 header bytes, then length payload bytes, then 1 checksum byte.
		/// </summary>
		private void ReceiveLoop()
		{
			byte[] circularBuffer = new byte[256];

			uint circularBufferAvailable = 0;
			uint wrIndex = 0;
			uint rdIndex = 0;

			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				// We do not have enough data for an SOT + data type + length
				if (circularBufferAvailable < 3)
				{
					// Only the missing part of the header is read. For example, with 1 byte left
					// over from resynchronising, 2 more are read.
					uint extraBytesNeeded = 3 - circularBufferAvailable;
					if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, extraBytesNeeded ))
					{
						break;
					}

					circularBufferAvailable += extraBytesNeeded;
				}

				if (!ValidHeaderInCircularBuffer( circularBuffer, rdIndex, out uint actualLength, true ))
				{
					this.validHeaderFirstChanceErrors++;

					// If recovery fails, the byte at rdIndex is dropped and the header check
					// repeats one byte later, so the stream slides forward until a valid header
					// lines up.
					if (!TryErrorRecovery( circularBuffer, rdIndex, out actualLength, ref circularBufferAvailable,
						ref wrIndex ))
					{
						IncrementIndex( ref rdIndex, 256 );
						circularBufferAvailable--;
						continue;
					}

					// Recovery inserted a byte into the ring, so the header is checked again from
					// the buffer, which also sets actualLength.
					if (!ValidHeaderInCircularBuffer( circularBuffer, rdIndex, out actualLength ))
					{
						this.validHeaderSecondChanceErrors++;

						IncrementIndex( ref rdIndex, 256 );
						circularBufferAvailable--;
						continue;
					}
				}

				// At least the 3 header bytes are already buffered, so only the part of the frame,
				// up to the trailing checksum byte, that is not yet buffered is still needed.
				uint frameLength = actualLength + 3 + 1;
				// Example: a length of 5 gives a 9-byte frame; with 3 bytes buffered, 6 more are
				// read.
				uint bytesRequired = circularBufferAvailable < frameLength ? frameLength - circularBufferAvailable : 0;
				if (bytesRequired > 0 && !ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesRequired ))
				{
					break;
				}

				circularBufferAvailable += bytesRequired;

				if (!CreateMessageFromCircularBuffer( circularBuffer, rdIndex, out SyncCardRxMessage message, true ))
				{
					this.createMessageFirstChanceErrors++;

					// A checksum failure is treated as a possible missing length byte. The frame
					// is rebuilt only if recovery inserts one and the recheck then passes.
					if (!TryErrorRecovery( circularBuffer, rdIndex, out actualLength, ref circularBufferAvailable,
						ref wrIndex ))
					{
						IncrementIndex( ref rdIndex, 256 );
						circularBufferAvailable--;
						continue;
					}

					if (!CreateMessageFromCircularBuffer( circularBuffer, rdIndex, out message ))
					{
						this.createMessageSecondChanceErrors++;
						IncrementIndex( ref rdIndex, 256 );
						circularBufferAvailable--;
						continue;
					}
				}

				HandleRxMessage( message );

				// actualLength is used here, after any recovery, so the read position skips
				// exactly the frame just handled, including any inserted byte.
				uint messageLength = actualLength + 3 + 1;
				AdvanceIndex( ref rdIndex, messageLength, 256 );
				circularBufferAvailable -= messageLength;
			}
		}

		/// <summary>
		/// Prints the unread bytes from rdIndex up to wrIndex in hex; an empty buffer prints a
		/// marker line before the label.
		/// </summary>
		private void DumpCircularBuffer( string label, byte[] circularBuffer, uint rdIndex,
			uint wrIndex )
		{
			if (rdIndex == wrIndex)
			{
				Console.WriteLine( "<Empty>" );
			}

			Console.Write( "{0} |", label );
			while (rdIndex != wrIndex)
			{
				Console.Write( "{0:x2}|", circularBuffer[rdIndex] );
				IncrementIndex( ref rdIndex, 256 );
			}

			Console.WriteLine();
		}

		/// <summary>
		/// Looks at the first three unread bytes to decide the repair. STX followed by a valid type
		/// means the length byte is assumed lost. A valid type in the first byte means the STX is
		/// assumed lost. Any other pattern gives false. On success, length holds the repaired
		/// payload length.
		/// </summary>
		private bool TryErrorRecovery( byte[] circularBuffer, uint rdIndex, out uint length,
			ref uint available, ref uint wrIndex )
		{
			trace.TraceEvent( TraceEventType.Information, 0, "TryErrorRecovery called..." );

			length = 0;

			try
			{
				byte[] candidate = new byte[3];
				CopyFromCircularBuffer( circularBuffer, rdIndex, candidate,
					3 );

				// FixedLengthMessage chooses between two repairs: one that inserts the type's only
				// allowed length, and one that searches for where the checksum falls.
				if (candidate[0] == 2 &&
				    SyncCardMessageCodes.ValidRxMessageType( candidate[1] ))
				{
					if (SyncCardMessageCodes.FixedLengthMessage( candidate[1] ))
					{
						return TryRecoverFromMissingFixedLength( candidate[1], circularBuffer, rdIndex, out length,
							ref available, ref wrIndex );
					}
					else
					{
						return TryRecoverFromMissingVariableLength( candidate[1], circularBuffer, rdIndex, out length,
							ref available, ref wrIndex );
					}
				}
				else if (SyncCardMessageCodes.ValidRxMessageType( candidate[0] ))
				{
					return TryRecoverFromMissingStx( circularBuffer, rdIndex, out length, ref available,
						ref wrIndex );
				}
			}
			catch (Exception e)
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"TryErrorRecovery: Encountered exception: {0}", e );

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}

			return false;
		}

		/// <summary>
		/// Assumes the frame starts at the type byte. It sums type, length and payload, adds 2 for
		/// the lost STX, and compares the total with the byte that follows. Example: type 0x10,
		/// length 2 and payload 01 02 sum to 0x15, plus 2 gives 0x17, so the next byte must be
		/// 0x17.
		/// </summary>
		private bool TryRecoverFromMissingStx( byte[] circularBuffer, uint rdIndex, out uint length,
			ref uint available, ref uint wrIndex )
		{
			this.missingStxAttempts++;
			trace.TraceEvent( TraceEventType.Information, 0,
				"TryRecoverFromMissingStx called...." );

			length = 0;

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Before: ", circularBuffer, rdIndex, wrIndex );
			}

			byte[] messageLength = new byte[2];
			CopyFromCircularBuffer( circularBuffer, rdIndex, messageLength,
				2 );

			// 252 is the largest length whose repaired frame still fits the ring: 2 + 252 + 1
			// bytes plus the inserted STX make 256.
			if (messageLength[1] > 252)
			{
				trace.TraceEvent( TraceEventType.Information, 0,
					string.Format( "TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)messageLength[1] ) );
				
				this.missingStxFailures++;
				return false;
			}

			// Type, length, payload and checksum; the checksum sits at the last of these
			// positions.
			uint bytesRequired = 2u + messageLength[1] + 1;
			if (available < bytesRequired)
			{
				uint bytesNeeded = bytesRequired - available;
				if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesNeeded ))
				{
					this.missingStxFailures++;
					return false;
				}

				available += bytesNeeded;
			}

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Message loaded: ", circularBuffer, rdIndex, wrIndex );
			}

			uint payload = rdIndex;
			byte candidateChecksum = 0;
			for (int next = 0; next < (bytesRequired - 1); next++)
			{
				candidateChecksum += circularBuffer[payload];
				IncrementIndex( ref payload, 256 );
			}
			candidateChecksum += 2;

			if (candidateChecksum == circularBuffer[payload])
			{
				trace.TraceEvent( TraceEventType.Information, 0,
					"TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", candidateChecksum );

				// Inserts STX at rdIndex, shifting the unread bytes up by one. wrIndex and the
				// unread count both grow by one, so rdIndex now points at a complete frame.
				InsertByte( circularBuffer, rdIndex, 2, wrIndex );
				IncrementIndex( ref wrIndex, 256 );
				available = available + 1;

				length = messageLength[1];

				if (trace.Switch.ShouldTrace( TraceEventType.Information ))
				{
					DumpCircularBuffer( "    After: ", circularBuffer, rdIndex, wrIndex );
				}

				return true;
			}
			else
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"TryRecoverFromMissingStx: Checksum mismatch: " +
					string.Format( "calculated {0:x2} got {1:x2}", candidateChecksum, circularBuffer[payload] ) );
				
				this.missingStxFailures++;
				return false;
			}
		}

		/// <summary>
		/// Assumes STX and type arrived but the length byte was lost. It reads STX, type, the
		/// type's maximum payload and the checksum, then sums all but the checksum and adds the
		/// expected length. If the total matches the checksum, the length byte is inserted at
		/// rdIndex + 2.
		/// </summary>
		private bool TryRecoverFromMissingFixedLength( byte messageType, byte[] circularBuffer, uint rdIndex, out uint length,
			ref uint available, ref uint wrIndex
		)
		{
			this.missingFixedLengthAttempts++;
			trace.TraceEvent( TraceEventType.Information, 0,
				"TryRecoverFromMissingFixedLength called..." );
			length = 0;

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Before: ", circularBuffer, rdIndex,
					wrIndex );
			}

			// For a type whose maximum is 4, 7 bytes are needed: STX, type, 4 payload bytes and
			// the checksum.
			uint bytesRequired = 2u + SyncCardMessageCodes.MaxBytesInMessage( messageType ) + 1;
			if (available < bytesRequired)
			{
				uint bytesNeeded = bytesRequired - available;
				if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesNeeded ))
				{
					this.missingFixedLengthFailures++;
					return false;
				}

				available = available + bytesNeeded;
			}

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Message loaded: ", circularBuffer, rdIndex,
					wrIndex );
			}

			uint payload = rdIndex;
			byte candidateChecksum = 0;
			// The sum covers STX, type and payload, plus the expected length for the missing
			// length byte, which the card's checksum includes.
			for (int next = 0; next < (bytesRequired - 1); next++)
			{
				candidateChecksum += circularBuffer[payload];
				IncrementIndex( ref payload, 256 );
			}
			candidateChecksum += SyncCardMessageCodes.MaxBytesInMessage( messageType );

			if (candidateChecksum == circularBuffer[payload])
			{
				if (trace.Switch.ShouldTrace( TraceEventType.Information ))
				{
					DumpCircularBuffer( $"    Checksum matches({candidateChecksum:x2}): ", circularBuffer, rdIndex,
						wrIndex );
				}

				uint lengthIndex = rdIndex;
				AdvanceIndex( ref lengthIndex, 2, 256 );
				// Shifting from rdIndex + 2 onward moves the payload and checksum up one slot, so
				// the frame takes the normal layout with its length byte restored.
				InsertByte( circularBuffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage( messageType ),
					wrIndex );
				IncrementIndex( ref payload, 256 );
				IncrementIndex( ref wrIndex, 256 );
				available = available + 1;

				length = SyncCardMessageCodes.MaxBytesInMessage( messageType );

				if (trace.Switch.ShouldTrace( TraceEventType.Information ))
				{
					DumpCircularBuffer( "    After: ", circularBuffer, rdIndex,
						wrIndex );
				}

				return true;
			}
			else
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"TryRecoverFromMissingFixedLength: Checksum mismatch: " +
					string.Format( "calculated {0:x2} got {1:x2}", candidateChecksum, circularBuffer[payload] ) );

				this.missingFixedLengthFailures++;
				return false;
			}
		}

		/// <summary>
		/// Assumes the length byte of a variable-length frame was lost. It starts with the shortest
		/// payload and grows it one byte at a time until the checksum matches and the next byte
		/// looks like the start of a frame. The length found is then inserted at rdIndex + 2.
		/// </summary>
		private bool TryRecoverFromMissingVariableLength( byte messageType, byte[] circularBuffer, uint rdIndex,
			out uint length,
			ref uint available, ref uint wrIndex
		)
		{
			this.missingVariableLengthAttempts++;
			trace.TraceEvent( TraceEventType.Information, 0,
				"TryRecoverFromMissingVariableLength called." );

			length = 0;

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Before: ", circularBuffer, rdIndex,
					wrIndex );
			}

			// STX, type, the minimum payload, the checksum and one look-ahead byte. For a minimum
			// of 1 this is 5 bytes.
			uint bytesRequired = 2u + SyncCardMessageCodes.MinBytesInMessage( messageType ) + 1 + 1;
			if (available < bytesRequired)
			{
				uint bytesNeeded = bytesRequired - available;
				if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesNeeded ))
				{
					this.missingVariableLengthFailures++;
					return false;
				}

				available = available + bytesNeeded;
			}

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    Min. message in buffer.", circularBuffer, rdIndex,
					wrIndex );
			}
			// We have enough bytes now to check at least one candidate
			int candidates = 0;

			uint firstData = rdIndex;
			byte candidateChecksum = 0;
			// Sums STX, type and the minimum payload. firstData is then the candidate checksum
			// position, and candidates - 2 is the payload length being tried.
			for (int next = 0; next < (SyncCardMessageCodes.MinBytesInMessage( messageType ) + 2); next++)
			{
				candidateChecksum += circularBuffer[firstData];
				IncrementIndex( ref firstData, 256 );
				candidates++;
			}

			// crcAt is the look-ahead byte just after the candidate checksum.
			uint crcAt = firstData;
			IncrementIndex( ref crcAt, 256 );
			// Keeps extending the candidate until the sum plus the payload count so far (the lost
			// length byte) equals the next byte and the byte after
			// that looks like the start of a new frame (STX or a valid type). It stops when the
			// frame reaches the type's maximum payload plus 4 bytes.
			while (((byte)(candidateChecksum + candidates - 2) != circularBuffer[firstData] ||
			        (circularBuffer[crcAt] != 2 &&
			         !SyncCardMessageCodes.ValidRxMessageType( circularBuffer[crcAt] ))) &&
			       bytesRequired < (SyncCardMessageCodes.MaxBytesInMessage( messageType ) + 4))
			{
				bytesRequired++;
				if (available < bytesRequired)
				{
					uint bytesNeeded = bytesRequired - available;
					if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesNeeded ))
					{
						this.missingVariableLengthFailures++;
						return false;
					}

					available = available + bytesNeeded;
				}

				candidateChecksum += circularBuffer[firstData];
				IncrementIndex( ref firstData, 256 );
				IncrementIndex( ref crcAt, 256 );
				candidates++;
			}

			trace.TraceEvent( TraceEventType.Information, 0,
				string.Format( "TryRecoverFromMissingLength: Completed {0} moves...", candidates ) );

			if (trace.Switch.ShouldTrace( TraceEventType.Information ))
			{
				DumpCircularBuffer( "    After looking for CRC: ", circularBuffer, rdIndex,
					wrIndex );
			}

			// Retested because the loop can also stop on the size limit without finding a match.
			if ((byte)(candidateChecksum + candidates - 2) == circularBuffer[firstData])
			{
				int sendLength = candidates - 2;
				trace.TraceEvent( TraceEventType.Information, 0,
					string.Format( "TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}",
						candidateChecksum, sendLength ) );

				// The search above has already read the look-ahead byte after the checksum.
				if (available < bytesRequired)
				{
					uint bytesNeeded = bytesRequired - available;
					if (!ReadIntoCircularBuffer( circularBuffer, ref wrIndex, bytesNeeded ))
					{
						trace.TraceEvent( TraceEventType.Error, 0,
							"TryRecoverFromMissingVariableLength: Failed to read in bytes." );

						this.missingVariableLengthFailures++;
						return false;
					}

					available = available + bytesNeeded;
				}

				if (trace.Switch.ShouldTrace( TraceEventType.Information ))
				{
					DumpCircularBuffer( "    Checksum matches: ", circularBuffer, rdIndex,
						wrIndex );
				}

				// Retested for the same reason: the loop may have stopped on the size limit with
				// the checksum matching but the look-ahead failing.
				if (circularBuffer[crcAt] == 2 ||
				    SyncCardMessageCodes.ValidRxMessageType( circularBuffer[crcAt] ))
				{
					uint lengthIndex = rdIndex;
					AdvanceIndex( ref lengthIndex, 2, 256 );
					// sendLength is at most the type's maximum payload, because the search stops
					// at that frame size, so the cast to byte keeps the value.
					InsertByte( circularBuffer, lengthIndex, (byte)sendLength, wrIndex );
					// As with a fixed length, the checksum byte moves up one slot.
					IncrementIndex( ref firstData, 256 );
					IncrementIndex( ref wrIndex, 256 );
					available = available + 1;

					length = (byte)sendLength;

					if (trace.Switch.ShouldTrace( TraceEventType.Information ))
					{
						DumpCircularBuffer( "    After: ", circularBuffer, rdIndex,
							wrIndex );
					}

					return true;
				}
				else
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"TryRecoverFromMissingLength: Variable length: Snoop failed for " +
						string.Format( "Message type {0:x2}. Byte after CRC was {1:x2}",
							messageType, circularBuffer[crcAt] ) );
				}
			}
			else
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
					string.Format( "Message type {0:x2}.", messageType ) );
			}

			this.missingVariableLengthFailures++;
			return false;
		}

		/// <summary>
		/// Shifts every byte from position up to the byte before wrIndex one slot higher, into the
		/// slot at wrIndex, and then writes value at position. Example: with position 5 and wrIndex
		/// 8, bytes 5, 6 and 7 move to 6, 7 and 8, and value goes into 5. Callers then advance
		/// wrIndex themselves. position must lie within the written bytes before wrIndex.
		/// </summary>
		private void InsertByte( byte[] circularBuffer, uint position, byte value, uint wrIndex )
		{
			uint lastLength = wrIndex;
			DecrementIndex( ref lastLength, 256 );
			while (lastLength != position)
			{
				// lets move the data up one space.
				circularBuffer[wrIndex] = circularBuffer[lastLength];
				DecrementIndex( ref wrIndex, 256 );
				// chars are being dropped. By moving the end one step back
				// we lose the very last data character, not the last byte which
				// was just written
				DecrementIndex( ref lastLength, 256 );
			}

			// When the loop ends, wrIndex is position + 1, so this moves the byte at position up
			// before it is overwritten.
			circularBuffer[wrIndex] = circularBuffer[lastLength];
			circularBuffer[position] = value;
		}

		/// <summary>
		/// Thread body. When the receive loop ends after a read failure or shutdown, the thread
		/// simply exits. An exception closes the connection if it is still open, and is rethrown
		/// only when the process is set to terminate on unhandled exceptions.
		/// </summary>
		private void ReceiverThread()
		{
			ThreadManager.Add();

			try
			{
				ReceiveLoop();
			}
			catch (Exception ex)
			{
				trace.TraceEvent( TraceEventType.Error, 0,
					"ReceiverThread: Failed because: {0}", ex );

				try
				{
					if (ConnectionOpen())
					{
						Close();
					}
				}
				catch (Exception ex2)
				{
					trace.TraceEvent( TraceEventType.Error, 0,
						"ReceiverThread: Trying to close after error failed because: {0}", ex2 );

					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}

		#endregion Other Methods and Functions

		#region Static Functions

		/// <summary>
		/// Advances one slot with wraparound; with size 256, index 255 becomes 0.
		/// </summary>
		private static void IncrementIndex( ref uint index, uint size )
		{
			index++;
			index %= size;
		}

		/// <summary>
		/// Steps back one slot; index 0 underflows to 4294967295, and since 2^32 is a multiple of
		/// 256, the modulo gives 255.
		/// </summary>
		private static void DecrementIndex( ref uint index, uint size )
		{
			index--;
			index %= size;
		}

		/// <summary>
		/// Advances by count with wraparound; for example, 254 advanced by 5 gives 3 when size is
		/// 256.
		/// </summary>
		private static void AdvanceIndex( ref uint index, uint count, uint size )
		{
			index += count;
			index %= size;
		}

		#endregion Static Functions
	}
}
