using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>Class which opens and manages connection to SyncCard</summary>
	internal sealed class ClientManagerMethodTree : PriroraConnection
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

		/// <summary>Delegate that client uses to handle message</summary>
		public delegate void TeltanexInfoMethodTree(SyncCardRxMessage rxMessage);

		private readonly object messageCountLock = new object();
		private readonly EventWaitHandle messageReturnEvent = new AutoResetEvent( false );
		private readonly EventWaitHandle clientLock = new AutoResetEvent( true );

		/// <summary>Mapping of message codes to handlers for each message</summary>
		private readonly Dictionary<byte, TeltanexInfoMethodTree> messageHandlers = new Dictionary<byte, TeltanexInfoMethodTree>();

		/// <summary>Format control setting of socket</summary>
		private readonly PriroraDeviceCommunication.FlowControl flowControl = new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.Software, 0x11, 0x13);
		/// <summary>Need this static so it's the same for all connections</summary>
		private static readonly long throttleIntervalTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

		/// <summary>Time to wait when the send budget is used up</summary>
		private const int SendDelayMilliseconds = 10;
		/// <summary>Time to wait for a reply</summary>
		private const int ReplyTimeoutMilliseconds = 1000;
		/// <summary>Buffer size</summary>
		private const int BufferSize = 64;

		/// <summary>Start of message byte</summary>
		private const byte StartOfText = 2;
		/// <summary>Number of header bytes (STX, CODE, LENGTH)</summary>
		private const uint HeaderSize = 3;
		/// <summary>Message code of the ping reply</summary>
		private const byte PingReplyCode = 0xFF;

		private Thread receiverThread;

		/// <summary>Which is the waiting for reply message code</summary>
		private uint? waitReplyCode;
		/// <summary>Object being sent to waiting caller, when received</summary>
		private SyncCardRxMessage replyMessage = null;

		/// <summary>Indicates if we are in firmware update mode</summary>
		private bool firmwareUpdateMode;

		/// <summary>
		///     True to warn on unhandled message codes, false otherwise, defaults to true but can be set to false when debugging to
		///     ignore unhandled messages for various reasons
		/// </summary>
		private bool warnOnUnhandledMessage;

		#region Debugging counts

		private int missingStxAttempts;
		private int missingStxFailures;
		private int missingFixedLengthAttempts;
		private int missingFixedLengthFailures;
		private int missingVariableLengthAttempts;
		private int missingVariableLengthFailures;
		private int validHeaderFirstChanceErrors;
		private int validHeaderSecondChanceErrors;
		private int createMessageFirstChanceErrors;
		private int createMessageSecondChanceErrors;
		
		private int bytesSentInInterval;
		/// <summary>Used to limit transmit speed for firmware updates</summary>
		private long intervalStartTimestamp;

		//Used to cause TestClose in receiver 
		private bool simulateClose;

		#endregion

		/// <summary>Constructor</summary>
		public ClientManagerMethodTree(PriroraDeviceCommunication deviceCommunication)
			: base(deviceCommunication)
		{
			receiverThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };

			ThreadManager.Add(receiverThread);
		}

		/// <summary>Gets or sets if we should warn on unhandled message codes or not</summary>
		public bool WarnOnUnhandledMessage
		{
			get { return warnOnUnhandledMessage; }
			set { warnOnUnhandledMessage = value; }
		}

		/// <summary>Show the connection</summary>
		public override void Show(string preamble)
		{
			base.Show(preamble);

			Console.WriteLine( $"{preamble}Firmware update mode: {firmwareUpdateMode}" );

			Console.WriteLine( preamble + "Wait reply message code: " + ( waitReplyCode != null ? $"{waitReplyCode:X2}" : "No reply is being waited for" ) );

			Console.WriteLine( $"{preamble}Missing STX recovery attempts: {missingStxAttempts}" );
			Console.WriteLine( $"{preamble}Missing STX recovery failures: {missingStxFailures}" );

			Console.WriteLine( $"{preamble}Missing fixed length recovery attempts: {missingFixedLengthAttempts}" );
			Console.WriteLine( $"{preamble}Missing fixed length recovery failures: {missingFixedLengthFailures}" );

			Console.WriteLine( $"{preamble}Missing variable length recovery attempts: {missingVariableLengthAttempts}" );
			Console.WriteLine( $"{preamble}Missing variable length recovery failures: {missingVariableLengthFailures}" );

			Console.WriteLine( $"{preamble}Valid header first chance errors: {validHeaderFirstChanceErrors}" );
			Console.WriteLine( $"{preamble}Valid header second chance errors: {validHeaderSecondChanceErrors}" );

			Console.WriteLine( $"{preamble}Create message first chance errors: {createMessageFirstChanceErrors}" );
			Console.WriteLine( $"{preamble}create message second chance errors: {createMessageSecondChanceErrors}" );

			Console.WriteLine( preamble + "Message handlers:" );

			foreach ( KeyValuePair<byte, TeltanexInfoMethodTree> b in messageHandlers )
				Console.WriteLine( $"{preamble}  Message Code: {b.Key:X} Handler: {b.Value.Method}" );
		}

		/// <summary>Add response handler for a message code</summary>
		public void AttachFile(byte messageCode, TeltanexInfoMethodTree handler)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, messageCode);
			// Dictionary.Add throws when a handler is already registered for the code, so each
			// code can have only one handler.
			messageHandlers.Add(messageCode, handler);
		}

		#region Testing functions for causing failures

		/// <summary>Only for testing, mimic a close will cause TestClose in receiver thread...</summary>
		public void ToggleClient()
		{
			simulateClose = true;
		}

		#endregion

		/// <summary>Sets firmware update mode to true which disables messages that can come in during firmware update</summary>
		public void BatchBuildCommand()
		{
			firmwareUpdateMode = true;
		}

		/// <summary>Turns off firmware update mode</summary>
		public void FormatXmlFile()
		{
			firmwareUpdateMode = false;
		}

		/// <summary>True if in firmware update mode</summary>
		public bool ExtractDialog
		{
			get { return firmwareUpdateMode; }
		}

		/// <summary>Open connection</summary>
		public override bool Open()
		{
			// base.Open opens the device communications...

			if (!base.Open())
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
				return false;
			}

			// start the receiver thread

			try
			{
				// A thread can only be started once, so reopening after Close starts a new receiver
				// thread in place of the finished one.
				if (receiverThread.IsAlive)
					traceSource.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");

				else
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
					if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
					{
						receiverThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
						ThreadManager.Add(receiverThread);
					}
					receiverThread.Start();
				}
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + e.Message);
				// The exception is rethrown only when process policy says unhandled exceptions end
				// the process. Otherwise the connection is closed and false is returned.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;

				Close();
				return false;
			}

			return true;
		}

		/// <summary>Send message to Sync Card</summary>
		public override bool Send(TxMessage txMessage)
		{
			// NOTE: Cannot leave info, because info goes to GUI and while firmware updating that causes GUI to crash!

			if (txMessage.Length > BufferSize)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, $"Send: Message too large for buffer: {txMessage}");
				return false; // too large
			}

			#region Wait if not enough space

			// At most BufferSize (64) bytes are sent per 10 ms window. For example, after 50 bytes
			// a 20-byte message waits 10 ms, then starts a new window counting 20.
			long timestamp = Stopwatch.GetTimestamp();
			// throttleIntervalTicks is static, so all connections share one interval length. The
			// counters themselves are kept per instance.
			if (timestamp >= intervalStartTimestamp + throttleIntervalTicks)
			{
				// timer expired, stop measuring and clear count
				intervalStartTimestamp = timestamp;
				bytesSentInInterval = 0;
			}
			if (bytesSentInInterval + txMessage.Length > BufferSize)
			{
				// no space, wait and clear count
				Thread.Sleep(SendDelayMilliseconds);
				intervalStartTimestamp = Stopwatch.GetTimestamp();
				bytesSentInInterval = txMessage.Length;
			}
			else
				bytesSentInInterval += txMessage.Length;

			#endregion

			bool sendResult = base.Send(txMessage);
			if (!sendResult)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
				// A failed send closes the connection, so later FreeNode calls return null at
				// once.
				Close();
			}

			return sendResult;
		}

		/// <summary>Sends a ping and waits for a reply</summary>
		public bool SearchClient(SyncCardTxMessage pingMessage)
		{
			var rxMessage = FreeNode(pingMessage, PingReplyCode);

			// Null when no reply arrived. A first payload byte of 0 is treated as success.
			bool result = rxMessage?.PayloadBuffer[0] == 0;
			if (rxMessage != null)
				SyncCardRxMessage.Return(rxMessage);
			return result;
		}

		//NOTE: Do not free rxMessage!!!!
		/// <summary>Sends a message and waits for a reply (excludes ping command)</summary>
		public SyncCardRxMessage FreeNode(SyncCardTxMessage txMessage, byte replyCode)
		{
			if (!ConnectionOpen)
				return null;

			try
			{
				lock (messageCountLock)
				{
					try
					{
						// The lock is held while waitReplyCode is set and the message is sent.
						// This stops the receiver thread from matching a reply before the caller
						// is ready.
						clientLock.WaitOne();
						waitReplyCode = replyCode;

						traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage);

						// A signal left over from an earlier, timed-out wait is cleared so that it
						// is not taken as this reply.
						messageReturnEvent.Reset();
						if (!Send(txMessage))
						{
							traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
							return null;
						}

						traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);

						// Releasing clientLock and waiting for the reply happen in one atomic
						// step. This lets HandleRxMessage run and set replyMessage without a
						// window in which the event could be missed. A timeout of 1000 ms returns
						// null.
						bool replied = WaitHandle.SignalAndWait(clientLock, messageReturnEvent, ReplyTimeoutMilliseconds, false);
						// Take clientLock back so the reply fields are read and cleared under it.
						clientLock.WaitOne();
						if (replied || replyMessage != null)
						{
							// The receiver only signals on a matching code. This check guards
							// against a reply that arrives between the wait and this read.
							if (replyMessage.Code != replyCode)
							{
								traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, replyCode, replyMessage.Code);

								Console.WriteLine("{0}", Environment.StackTrace);
								// lets toss that bogus message back where it came from!
								SyncCardRxMessage.Return(replyMessage);

								return null;
							}

							traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
							return replyMessage;
						}

						traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
					}
					finally
					{
						// Ownership of a returned reply passes to the caller, so the field is only
						// cleared here, never returned to the pool.
						replyMessage = null; // cannot return here this message is going back to client!
						waitReplyCode = null;
						clientLock.Set();
					}
				}
			}
			catch ( Exception e )
			{
				if ( ConnectionOpen )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + e.Message );
					Close();

					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
						throw;
				}
			}

			return null;
		}

		private bool ReadBytesAndWriteToCircularBuffer(byte[] circularBuffer, ref uint writeIndex, uint count)
		{
			// Scratch buffer for the read. Count must not exceed its 256 bytes.
			var buffer = new byte[BufferSize * 4];
			if ( !ReadWhenReady( buffer, count ) )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection." );
				Close();
				return false;
			}

			// Test hook set by ToggleClient. It makes the next read act as a connection failure.
			if ( simulateClose )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error." );
				simulateClose = false;
				Close();
				return false;
			}

			for ( uint index = 0; index < count; ++index )
			{
				// Bytes wrap at the ring size of 256, so indexes stay in range.
				circularBuffer[writeIndex] = buffer[index];
				Increment( ref writeIndex, BufferSize * 4 );
			}

			return true;
		}

		private void CopyFromCircularBuffer(byte[] circularBuffer, uint readIndex, byte[] destination, uint count)
		{
			for ( uint i = 0; i < count; ++i )
			{
				destination[i] = circularBuffer[readIndex];
				Increment( ref readIndex, BufferSize * 4 );
			}
		}

		private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint readIndex, out uint payloadLength, bool quiet = false)
		{
			payloadLength = 0;

			if ( circularBuffer[readIndex] != StartOfText )
			{
				if ( !quiet )
					traceSource.TraceEvent( TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", circularBuffer[readIndex] );

				return false;
			}

			Increment( ref readIndex, BufferSize * 4 );
			byte type = circularBuffer[readIndex];
			if ( !SyncCardMessageCodes.ValidRxMessageType( type ) )
			{
				if ( !quiet )
					traceSource.TraceEvent( TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", type );

				return false;
			}

			Increment( ref readIndex, BufferSize * 4 );
			payloadLength = circularBuffer[readIndex];
			if ( !SyncCardMessageCodes.ValidRxMessageDataCount( type, circularBuffer[readIndex] ) )
			{
				if ( !quiet )
					traceSource.TraceEvent( TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", payloadLength, type );

				return false;
			}

			return true;
		}

		private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint readIndex, out SyncCardRxMessage rxMessage, bool quiet = false)
		{
			rxMessage = SyncCardRxMessage.Allocate();

			CopyFromCircularBuffer( circularBuffer, readIndex, rxMessage.HeaderBuffer, HeaderSize );
			Advance( ref readIndex, HeaderSize, BufferSize * 4 );

			// The PayloadLength of the message must come from the header copied just above. The
			// extra byte reads the check byte that follows the payload.
			CopyFromCircularBuffer( circularBuffer, readIndex, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u );

			if ( !rxMessage.CheckCrc(out var calculatedCrc, out var receivedCrc) )
			{
				if ( !quiet )
					traceSource.TraceEvent( TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCrc, receivedCrc, rxMessage.Code, rxMessage.PayloadLength );

				SyncCardRxMessage.Return( rxMessage );
				rxMessage = null;
				return false;
			}

			return true;
		}

		private void HandleRxMessage(SyncCardRxMessage rxMessage)
		{
			try
			{
				// clientLock serialises this method with FreeNode, so waitReplyCode and
				// replyMessage are never changed halfway through either method.
				clientLock.WaitOne();

				// A reply awaited by FreeNode is handed over directly, bypassing the handlers.
				// Clearing waitReplyCode makes sure only the first matching frame is delivered.
				if ( waitReplyCode != null && rxMessage.Code == waitReplyCode.Value )
				{
					waitReplyCode = null;
					replyMessage = rxMessage;
					messageReturnEvent.Set();

					return;
				}

				// In firmware update mode, every message that is not an awaited reply is returned
				// to the pool.
				if ( !firmwareUpdateMode ) // only process messages inside circular buffer if we are not doing firmware update...
				{
					if ( rxMessage.Code != 0x90 )
						traceSource.TraceEvent( TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage );

					// see if we need an auto handler for it...
					if ( messageHandlers.ContainsKey( rxMessage.Code ) )
					{
						// found handler for it...

						TeltanexInfoMethodTree dataViewHandler = messageHandlers[rxMessage.Code];

						// invoking a delegate if there is no attached hander will crash....
						if ( dataViewHandler != null )
						{
							try
							{
								// call the handler...
								dataViewHandler( rxMessage );
								// The handler now owns rxMessage. Returning here keeps it from
								// being passed back to the pool.
								return;
							}
							catch ( Exception e )
							{
								traceSource.TraceEvent( TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", e );

								if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
									throw;
							}
						}
						// else a handled message came in and there is no hander for it, let pass through
					}
					else
					{
						// else unhandled message...

						if ( WarnOnUnhandledMessage )
							traceSource.TraceEvent( TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code );

						// toss it!
						SyncCardRxMessage.Return( rxMessage );
						return;
					}
				}
				else // else firmware update so toss all messages
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code );

					// toss it!
					SyncCardRxMessage.Return( rxMessage );
				}
			}
			finally
			{
				clientLock.Set();
			}
		}

		private void ReceiveMessages()
		{
			var buffer = new byte[BufferSize * 4];

			// number of bytes in the circular buffer, write position and read position
			uint bytesInBuffer = 0, writeIndex = 0, readIndex = 0;

			// loop and read a character and try to extract a message from the method is interrupted or an error occurs
			while ( !LifetimeManagement.ApplicationHasBegunShuttingDown )
			{
				// At least a full header must be in the ring before it can be checked. After a
				// byte is dropped, only the missing bytes are read.
				if ( bytesInBuffer < HeaderSize ) // see if we need to read some characters
				{
					uint headerBytesNeeded = HeaderSize - bytesInBuffer;

					// there is no character to read, must block and wait for one
					if ( !ReadBytesAndWriteToCircularBuffer( buffer, ref writeIndex, headerBytesNeeded ) )
						break;

					bytesInBuffer += headerBytesNeeded; // bytes read
				}

				if ( !ValidHeaderInCircularBuffer( buffer, readIndex, out uint payloadLength, true ) )
				{
					validHeaderFirstChanceErrors++;

					// Recovery can read more bytes and insert one byte into the ring, which
					// changes bytesInBuffer and writeIndex. readIndex stays put, so the header is
					// checked again at the same place.
					if ( !TryErrorRecovery( buffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex ) )
					{
						// Recovery failed, so one byte is dropped and the search for a frame start
						// resumes on the next byte.
						Increment( ref readIndex, BufferSize * 4 );
						bytesInBuffer--;
						continue;
					}

					if ( !ValidHeaderInCircularBuffer( buffer, readIndex, out payloadLength ) )
					{
						validHeaderSecondChanceErrors++;
						Increment( ref readIndex, BufferSize * 4 );
						bytesInBuffer--;
						continue;
					}
				}

				// Payload plus the trailing check byte.
				uint bodyBytes = payloadLength + 1;
				uint frameBytes = HeaderSize + bodyBytes;
				// make sure payload and checksum are in the circular buffer
				if ( bytesInBuffer < frameBytes )
				{
					uint missingBytes = frameBytes - bytesInBuffer;
					if ( !ReadBytesAndWriteToCircularBuffer( buffer, ref writeIndex, missingBytes ) )
						break;

					bytesInBuffer += missingBytes; // number of bytes in cb
				}
				
				if ( !CreateMessageFromCircularBuffer( buffer, readIndex, out var rxMessage, true ) )
				{
					createMessageFirstChanceErrors++;
					if ( !TryErrorRecovery( buffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex ) )
					{
						Increment( ref readIndex, BufferSize * 4 );
						bytesInBuffer--;
						continue;
					}

					if ( !CreateMessageFromCircularBuffer( buffer, readIndex, out rxMessage ) )
					{
						createMessageSecondChanceErrors++;
						Increment( ref readIndex, BufferSize * 4 );
						bytesInBuffer--;
						continue;
					}
				}

				HandleRxMessage( rxMessage );

				// A whole frame is STX, CODE, LENGTH, payload and check. For example, a payload of
				// 5 gives 5 + 3 + 1 = 9 bytes consumed.
				uint messageSize = payloadLength + HeaderSize + 1;
				Advance( ref readIndex, messageSize, BufferSize * 4 );
				bytesInBuffer -= messageSize;
			}
		}

		/// <summary>
		/// Prints the bytes from readIndex up to writeIndex. When the two indexes are equal, only
		/// the empty marker and the title are printed.
		/// </summary>
		private void DumpCircularBuffer(string title, byte[] circularBuffer, uint readIndex, uint writeIndex)
		{
			if ( readIndex == writeIndex )
				Console.WriteLine( "<Empty>" );

			Console.Write( "{0} |", title );

			while ( readIndex != writeIndex )
			{
				Console.Write( "{0:x2}|", circularBuffer[readIndex] );
				Increment( ref readIndex, BufferSize * 4 );
			}

			Console.WriteLine();
		}

		// Given the current circular buffer dump, check for errors in the currently read (when error is denoted) type
		//  and based on that try to rebuild a valid STX, or valid type or a valid length
		// returns TRUE if it was able to rebuild the message
		// returns FALSE if it was unable to rebuild a valid message
		private bool TryErrorRecovery(byte[] circularBuffer, uint readIndex, out uint payloadLength, ref uint bytesInBuffer, ref uint writeIndex)
		{
			traceSource.TraceEvent( TraceEventType.Information, 0, "TryErrorRecovery called..." );

			payloadLength = 0;

			try
			{
				// pick off first three bytes
				byte[] type3Header = new byte[HeaderSize];
				CopyFromCircularBuffer( circularBuffer, readIndex, type3Header, HeaderSize );

				// STX and a valid code are present, so the length byte is taken to be missing.
				// Fixed-length types know their size. Variable-length types must search for a
				// matching checksum.
				if ( type3Header[0] == StartOfText && SyncCardMessageCodes.ValidRxMessageType( type3Header[1] ) ) // if valid message type
					return SyncCardMessageCodes.FixedLengthMessage( type3Header[1] ) ? TryRecoverFromMissingFixedLength( type3Header[1], circularBuffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex ) : TryRecoverFromMissingVariableLength(type3Header[1], circularBuffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex);

				// The first byte is a valid code rather than STX, so recovery only tries the case
				// where the STX was dropped.
				return SyncCardMessageCodes.ValidRxMessageType( type3Header[0] ) && TryRecoverFromMissingStx( circularBuffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex );
			}
			catch ( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", e );

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}

			return false;
		}

		private bool TryRecoverFromMissingStx
			(
			byte[] circularBuffer,
			uint readIndex,
			out uint payloadLength,
			ref uint bytesInBuffer,
			ref uint writeIndex
			)
		{
			#region Message format

			// two byte message maybe (when no STX)
			//+--------+--------+------ ... ------+--------+
			//| ID     | LENGTH | <LENGTH> BYTEs | CHECK  |
			//+--------+--------+------ ... ------+--------+

			#endregion

			missingStxAttempts++;

			traceSource.TraceEvent( TraceEventType.Information, 0, "TryRecoverFromMissingStx called...." );

			payloadLength = 0;

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Before: ", circularBuffer, readIndex, writeIndex );

			// look at the first two and make sure length is ok

			byte[] pHeader = new byte[2];
			CopyFromCircularBuffer( circularBuffer, readIndex, pHeader, 2 );
			// pHeader contains the ID ("CODE") and the LENGTH

			if ( pHeader[1] > 252 )
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Invalid length {pHeader[1]:x2}" );
				missingStxFailures++;
				return false;
			}

			// Without STX the frame is CODE, LENGTH, payload and check. For example, a length of 4
			// gives 2 + 4 + 1 = 7 bytes.
			uint currentSize = 2u + pHeader[1] + 1u;

			// make sure we have all bytes in buffer
			if ( bytesInBuffer < currentSize )
			{
				// not enough bytes in cb, so get some...
				uint bytesNeeded = currentSize - bytesInBuffer;
				// read that number of bytes...
				if ( !ReadBytesAndWriteToCircularBuffer( circularBuffer, ref writeIndex, bytesNeeded ) )
				{
					missingStxFailures++;
					return false;
				}

				bytesInBuffer = bytesInBuffer + bytesNeeded; // account for bytes read
			}

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Message loaded: ", circularBuffer, readIndex, writeIndex );

			// check crc
			uint checkIndex = readIndex;
			byte checksum = 0;

			for ( int i = 0; i < currentSize - 1; ++i )
			{
				checksum += circularBuffer[checkIndex];
				Increment( ref checkIndex, BufferSize * 4 );
			}

			// The sum runs over code, length and payload. Adding STX makes the total equal the
			// check that a full STX, CODE, LENGTH frame would carry, so a match shows that only
			// the STX was lost.
			checksum += StartOfText;

			// compare generated check to message check
			if ( checksum == circularBuffer[checkIndex] )
			{
				// overwrite STX
				traceSource.TraceEvent( TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Checksum matches with added STX ({checksum:x2})" );

				// STX, CODE, LENGTH...

				InsertIntoCircularBuffer( circularBuffer, readIndex, StartOfText, writeIndex );
				Increment( ref writeIndex, BufferSize * 4 );
				bytesInBuffer = bytesInBuffer + 1; // replaced 2 bytes with 3 so add 1...


				payloadLength = pHeader[1];

				if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    After: ", circularBuffer, readIndex, writeIndex );

				return true;
			}

			traceSource.TraceEvent( TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " +
			                                                 $"calculated {checksum:x2} got {circularBuffer[checkIndex]:x2}" );
			missingStxFailures++;
			return false;
		}

		private bool TryRecoverFromMissingFixedLength
			(
			byte messageType,
			byte[] circularBuffer,
			uint readIndex,
			out uint payloadLength,
			ref uint bytesInBuffer,
			ref uint writeIndex
			)
		{
			#region Message format

			//+------+--------+------ ... ------+--------ETX
			//| ID   |<PAYLOAD BYTEs>         | CHECK |   |
			//+------+--------+------ ... ------+--------+

			#endregion

			missingFixedLengthAttempts++;

			traceSource.TraceEvent( TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called..." );

			payloadLength = 0;

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Before: ", circularBuffer, readIndex, writeIndex );

			// Frame without its length byte: 2 header bytes, the fixed payload, and 1 check byte.
			uint t = 2u + SyncCardMessageCodes.MaxBytesInMessage( messageType ) + 1u;

			// make sure we have all bytes in buffer
			if ( bytesInBuffer < t )
			{
				// not enough bytes in cb, so get some...
				uint bytesNeeded = t - bytesInBuffer;
				// read that number of bytes...
				if ( !ReadBytesAndWriteToCircularBuffer( circularBuffer, ref writeIndex, bytesNeeded ) )
				{
					missingFixedLengthFailures++;
					return false;
				}

				bytesInBuffer = bytesInBuffer + bytesNeeded; // account for bytes read
			}

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Message loaded: ", circularBuffer, readIndex, writeIndex );

			// check crc
			uint checkIndex = readIndex;
			byte checksum = 0;
			for ( int i = 0; i < t - 1; ++i )
			{
				checksum += circularBuffer[checkIndex];
				Increment( ref checkIndex, BufferSize * 4 );
			}
			checksum += SyncCardMessageCodes.MaxBytesInMessage( messageType ); // the check covers the missing length byte too

			// compare generated check to message check
			if ( checksum == circularBuffer[checkIndex] )
			{
				if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( string.Format( "    Checksum matches({0:x2}): ", checksum ), circularBuffer, readIndex, writeIndex );

				uint lengthIndex = readIndex;
				// overwrite two bytes
				Advance( ref lengthIndex, 2, BufferSize * 4 );
				InsertIntoCircularBuffer( circularBuffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage( messageType ), writeIndex );
				Increment( ref checkIndex, BufferSize * 4 ); // CRC moved up by one
				Increment( ref writeIndex, BufferSize * 4 );
				bytesInBuffer = bytesInBuffer + 1; // replaced 5 bytes with 6 so add 1...
				payloadLength = SyncCardMessageCodes.MaxBytesInMessage( messageType );

				if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    After: ", circularBuffer, readIndex, writeIndex );

				return true;
			}

			traceSource.TraceEvent( TraceEventType.Error, 0, $"TryRecoverFromMissingFixedLength: Checksum mismatch: calculated {checksum:x2} got {circularBuffer[checkIndex]:x2}" );

			missingFixedLengthFailures++;
			return false;
		}

		private bool TryRecoverFromMissingVariableLength
			(
			byte messageType,
			byte[] circularBuffer,
			uint readIndex,
			out uint payloadLength,
			ref uint bytesInBuffer,
			ref uint writeIndex
			)
		{
			missingVariableLengthAttempts++;

			traceSource.TraceEvent( TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called." );

			payloadLength = 0; // default not recovered

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Before: ", circularBuffer, readIndex, writeIndex );

			// read 2 bytes, 1 to calc min
			uint c = 2u + SyncCardMessageCodes.MinBytesInMessage( messageType ) + 1u + 1u;

			// make sure we have all bytes in buffer
			if ( bytesInBuffer < c )
			{
				// not enough bytes in cb, so get some...
				uint bytesNeeded = c - bytesInBuffer;
				// read that number of bytes...
				if ( !ReadBytesAndWriteToCircularBuffer( circularBuffer, ref writeIndex, bytesNeeded ) )
				{
					missingVariableLengthFailures++;
					return false;
				}

				bytesInBuffer = bytesInBuffer + bytesNeeded; // account for bytes read
			}

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Min. message in buffer.", circularBuffer, readIndex, writeIndex );

			// calculate checksum in minimum length msg

			uint p = 0;
			uint iconPTR = readIndex;
			byte checksum = 0;
			for ( int i = 0; i < SyncCardMessageCodes.MinBytesInMessage( messageType ) + 2; ++i )
			{
				checksum += circularBuffer[iconPTR];
				Increment( ref iconPTR, BufferSize * 4 );

				p++; // number of iters thru loop
			}

			// iconPTR is on CRC byte (MIN + 1), checksum / iconPTR (MIN + 2) should be start byte of next message

			uint nextIndex = iconPTR;
			Increment( ref nextIndex, BufferSize * 4 );

			// while checksum (plus payload count, for the missing length byte) not match AND not at max length(a) AND value at MIN, MIN+1 is something else...
			while ( ( (byte) ( checksum + p - 2 ) != circularBuffer[iconPTR] || ( circularBuffer[nextIndex] != StartOfText && !SyncCardMessageCodes.ValidRxMessageType( circularBuffer[nextIndex] ) ) ) && c < SyncCardMessageCodes.MaxBytesInMessage( messageType ) + 4 )
			{
				c++; // making total length greater each time

				// wait on new character/read it
				if ( bytesInBuffer < c )
				{
					uint bytesNeeded = c - bytesInBuffer;
					// read that number of bytes...
					if ( !ReadBytesAndWriteToCircularBuffer( circularBuffer, ref writeIndex, bytesNeeded ) )
					{
						// read the bytes
						missingVariableLengthFailures++;
						return false;
					}
					bytesInBuffer = bytesInBuffer + bytesNeeded; // account for bytes read
				}

				// keep generating new checksum
				checksum += circularBuffer[iconPTR];
				Increment( ref iconPTR, BufferSize * 4 ); // read ptr moves sooner than check offset...
				Increment( ref nextIndex, BufferSize * 4 );
				p++; // number of iters thru loop
			}

			traceSource.TraceEvent( TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Completed {p} moves..." );

			if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    After looking for CRC: ", circularBuffer, readIndex, writeIndex );

			if ( (byte) ( checksum + p - 2 ) == circularBuffer[iconPTR] ) // crc matches
			{
				// p counts the bytes summed so far: code, length slot and payload guesses.
				// Dropping the two header bytes leaves the payload length. For example, p = 7
				// gives a length of 5.
				int entryID = (int) p - 2; // new length is number of bytes in "p" - 2, since we only care about post-MIN
				// STX, LENGTH, then provided PAYLOAD, CRC
				// new length (p) is 1 header, 2 fixed, [new variable payload], 1 check, 1 byte after message (0 and fixed) or message type (var or nop)

				traceSource.TraceEvent( TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Checksum matches! ({checksum:x2}) New length is {entryID:x2}" );

				// the search above has already read the byte after the CRC

				if ( bytesInBuffer < c )
				{
					// we need one more
					uint bytesNeeded = c - bytesInBuffer;
					if ( !ReadBytesAndWriteToCircularBuffer( circularBuffer, ref writeIndex, bytesNeeded ) )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes." );

						missingVariableLengthFailures++;
						return false;
					}

					bytesInBuffer = bytesInBuffer + bytesNeeded;
				}

				if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    Checksum matches: ", circularBuffer, readIndex, writeIndex );

				if ( circularBuffer[nextIndex] == StartOfText || SyncCardMessageCodes.ValidRxMessageType( circularBuffer[nextIndex] ) )
				{
					uint lengthIndex = readIndex;
					Advance( ref lengthIndex, 2, BufferSize * 4 );
					InsertIntoCircularBuffer( circularBuffer, lengthIndex, (byte) entryID, writeIndex );
					Increment( ref iconPTR, BufferSize * 4 ); // CRC moved up by one
					Increment( ref writeIndex, BufferSize * 4 );
					bytesInBuffer = bytesInBuffer + 1; // replaced 5 bytes with 6 so add 1...
					payloadLength = (byte) entryID;

					if ( traceSource.Switch.ShouldTrace( TraceEventType.Information ) ) DumpCircularBuffer( "    After: ", circularBuffer, readIndex, writeIndex );

					return true; // we fixed it!
				}

				traceSource.TraceEvent( TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
				                                                 $"Message type {messageType:x2}. Byte after CRC was {circularBuffer[nextIndex]:x2}" );
			}
			else
				traceSource.TraceEvent( TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
				                                                 $"Message type {messageType:x2}." );

			// fall thru if we can't find next CRC
			missingVariableLengthFailures++;
			return false;
		}

		/// <summary>
		/// Shifts every byte from insertIndex up to the byte before endIndex one slot forward, then
		/// writes value at insertIndex. The caller must then advance writeIndex by one, because the
		/// buffer now holds one more byte.
		/// </summary>
		private void InsertIntoCircularBuffer(byte[] circularBuffer, uint insertIndex, byte value, uint endIndex)
		{
			uint sourceIndex = endIndex;

			Decrement( ref sourceIndex, BufferSize * 4 );
			while ( sourceIndex != insertIndex )
			{
				circularBuffer[endIndex] = circularBuffer[sourceIndex];
				Decrement( ref endIndex, BufferSize * 4 );
				Decrement( ref sourceIndex, BufferSize * 4 );
			}

			circularBuffer[endIndex] = circularBuffer[sourceIndex];

			// Once the loop ends, endIndex is one past insertIndex. The byte that was at
			// insertIndex has been copied there, so writing the new value here loses no data.
			circularBuffer[insertIndex] = value;
		}

		/// <summary>Thread waiting for messages from serial port</summary>
		private void ReceiverThread()
		{
			// Registers the receiver thread itself with ThreadManager.
			ThreadManager.Add( (string) null );

			try
			{
				ReceiveMessages();

				// Reached when shutdown begins or a read fails, which closes the connection.
				Show( "RxThreadFinished " );
			}
			catch ( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", e );

				try
				{
					if ( ConnectionOpen )
					{
						Show( "RxThreadException " );
						Close();
					}
				}
				catch ( Exception e2 )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", e2 );
					if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
						throw;
				}
				if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
		}

		/// <summary>Move to next element in circular buffer</summary>
		private static void Increment(ref uint index, uint size)
		{
			index = index + 1;
			index = index % size;
		}

		/// <summary>Move to previous element in circular buffer</summary>
		private static void Decrement(ref uint index, uint size)
		{
			index = index - 1;
			// Unsigned wrap keeps this correct only for power-of-two sizes: 0 - 1 gives
			// uint.MaxValue, and uint.MaxValue % 256 = 255, the last slot. With a size that is not
			// a power of two the result would not be size - 1.
			index = index % size;
		}

		private static void Advance(ref uint index, uint count, uint size)
		{
			index = index + count;
			index = index % size;
		}

		/// <summary>Set format control settings</summary>
		public void UnregisterXmlFile(PriroraDeviceCommunication deviceCommunication)
		{
			if ( !deviceCommunication.SetFlowControl( flowControl ) )
				traceSource.TraceEvent( TraceEventType.Warning, 0, "Sync Card unable to set flow control settings." );

			// Sets flow control first and then the baud rate. A failure of either is only logged,
			// and the method continues.
			if ( !deviceCommunication.SetBaudRate( 115200u ) )
				traceSource.TraceEvent( TraceEventType.Warning, 0, "Sync Card unable to set baud rate." );
		}
	}
}
