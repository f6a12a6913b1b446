using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.FtdiComms;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	internal sealed class TextFileResolverRegistryTree : ToolboxHelperRegistryTree
	{
		public delegate void EmulatorOptionsRegistryTree( FunctionListRegistryTree rxMessage );

		/// <summary>
		/// Upper bound on how long a sender blocks for its reply before giving up and returning
		/// null.
		/// </summary>
		private const int ReplyTimeoutMs = 1000;

		private static readonly PRIRORA.Severity.SeverityTraceSource Log =
			new PRIRORA.Severity.SeverityTraceSource( "SyncCardConnection", true );

		// NOTE: Accessed from multiple threads
		private uint messageCodeToWaitFor;

		// NOTE: Accessed from multiple threads
		private FunctionListRegistryTree replyMessage;

		// Lock around reading/writing replyMessage and messageCodeToWaitFor
		private readonly object sendLock = new object();

		// Signaled when a message has arrived
		private readonly EventWaitHandle replyReceived = new AutoResetEvent( false );

		// Read thread name to handle the separate reading of responses and processing incoming messages
		private Thread rxThread;

		// Gets set when data is available to be read
		private AutoResetEvent dataAvailable;

		// Message handling dictionary
		private readonly Dictionary<byte, EmulatorOptionsRegistryTree> messageHandlers =
			new Dictionary<byte, EmulatorOptionsRegistryTree>();

		// Controls the firmware flash message handling
		private bool firmwareUpdateMode;

		public TextFileResolverRegistryTree( string deviceId ) :
			base( deviceId, new FtdiCommsDriver() )
		{
			// Clears the awaited code to zero, the value the receiver treats as "no sender
			// waiting".
			StopWaitingForMessage();

			rxThread = new Thread( ReceiverThread )
			{
				IsBackground = true, Name = "Sync Card Rx Thread"
			};

			// The receive thread is created here and again by an open after it has ended; it is started by the open.
			StoreEventArgsStubLoader.QuoteOptions( rxThread );
		}

		private FtdiCommsDriver FtdiConnection => HideMethod as FtdiCommsDriver;

		public override void ResolveDockingPane( string indent )
		{
			base.ResolveDockingPane( indent );

			FTDI ftdi = FtdiConnection.FtdiDevice;
			Console.WriteLine( "{0}FTDI Device: {1}", indent
			                 , ftdi == null ? "Null" : ftdi.ToString() );

			Console.WriteLine( "{0}Firmware Update Mode: {1}"
			                 , indent, firmwareUpdateMode );

			Console.WriteLine( "{0}Message Handlers:", indent );
			foreach( KeyValuePair<byte, EmulatorOptionsRegistryTree> entry in messageHandlers )
			{
				Console.WriteLine
					( "{0}  Message Code: {1:X} Handler: {2}", indent
					, entry.Key, entry.Value.Method );
			}
		}

		// Adds a handler which will get called automatically when a message with the specified message code
		// is received.
		public void DisposeTemplate( byte messageCode, EmulatorOptionsRegistryTree handler )
		{
			Log.TraceEvent
				( TraceEventType.Verbose, 0
				, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
				handler.Method.ToString(), messageCode );
			// Dictionary.Add throws on a duplicate code, so each message code can have only one
			// handler.
			messageHandlers.Add( messageCode, handler );
		}

		// Mark that the sync card has entered firmware update mode. ie all messages are for the bootloader
		public void ProcessSolution()
		{
			// While set, unsolicited messages are logged and released instead of reaching the
			// registered handlers; replies to a waiting sender still get through.
			firmwareUpdateMode = true;
		}

		public void CopyBookmark()
		{
			firmwareUpdateMode = false;
		}

		public bool AttachConfig => firmwareUpdateMode;

		// Open the connection with the sync card and setup the port
		public override bool QuoteSymbol()
		{
			// Mutex protects port setup
			lock( FtdiConnection.FtdiLock )
			{
				// Open the FTDI device
				if( !base.QuoteSymbol() )
				{
					Log.TraceEvent( TraceEventType.Error, 0, "Open: Open failed." );
					return false;
				}

				try
				{
					// Set the physical port settings
					FTDI.FT_STATUS ftStatus = FtdiConnection.FtdiDevice.SetBaudRate( 115200 );

					if( ftStatus != FTDI.FT_STATUS.FT_OK )
					{
						Log.TraceEvent
							( TraceEventType.Error, 0, "Open: Failed to set Baud rate: " + ftStatus );
						FtdiConnection.DropFtdiDevice();
						return false;
					}

					// RTS/CTS hardware flow control; 0x11 and 0x13 are the XON and XOFF characters
					// the call requires, unused in this mode.
					ftStatus = FtdiConnection.FtdiDevice.SetFlowControl
						( FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13 );

					if( ftStatus != FTDI.FT_STATUS.FT_OK )
					{
						Log.TraceEvent
							( TraceEventType.Error, 0, "Open: Failed to set flow control: " + ftStatus );
						FtdiConnection.DropFtdiDevice();
						return false;
					}

					// The event is created once and reused on reopen, since the receive thread may
					// still be blocked on it.
					if( dataAvailable == null )
					{
						// We want to wait to timeout if no data is coming back from the device
						dataAvailable = new AutoResetEvent( false );
					}

					// Set the event notification on the physical device
					ftStatus = FtdiConnection.FtdiDevice.SetEventNotification
						( FTDI.FT_EVENTS.FT_EVENT_RXCHAR, dataAvailable );

					// A failed notification setup is only logged, not treated as fatal, so the
					// open still succeeds.
					if( ftStatus != FTDI.FT_STATUS.FT_OK )
					{
						Log.TraceEvent
							( TraceEventType.Error, 0, "Open: SetEventNotification returned status {0}"
							, ftStatus );
					}

					// And finally start receiving
					if( !rxThread.IsAlive )
					{
						if( ( rxThread.ThreadState & System.Threading.ThreadState.Unstarted ) == 0 )
						{
							rxThread = new Thread( ReceiverThread )
							{
								IsBackground = true, Name = "Sync Card Rx Thread"
							};
							StoreEventArgsStubLoader.QuoteOptions( rxThread );
						}

						rxThread.Start();
					}
				}
				catch( Exception ex )
				{
					Log.TraceEvent( TraceEventType.Error, 0, "Open: Exception: " + ex.Message );

					if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					{
						throw;
					}

					FtdiConnection.DropFtdiDevice();
					return false;
				}
			}

			return true;
		}

		public bool ListMemory( MenuStreamStubLoader message )
		{
			// Waits for reply code 0xff; success means its first data byte is zero.
			FunctionListRegistryTree     rsp = SplitStub( message, 0xff );
			bool result = rsp != null && rsp.DeleteSolution[0] == 0;
			if( rsp != null )
			{
				FunctionListRegistryTree.SplitStub( rsp );
			}
			return result;
		}

		public FunctionListRegistryTree SplitStub( MenuStreamStubLoader message, byte replyCode )
		{
			if( !ExtractBuilder() )
			{
				return null;
			}

			try
			{
				// Mutex ensures only one thread can be sending a message and waiting for the reply at a time
				lock( this.sendLock )
				{
					// Set before sending so a fast reply is not mistaken for an unsolicited
					// message by the receive thread.
					this.replyReceived.Reset();
					this.messageCodeToWaitFor = replyCode;

					Log.TraceEvent
						( TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}",
						message.ToString() );

					if( !DisposeDirectory( message ) )
					{
						Log.TraceEvent
							( TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message" );
						return null;
					}

					Log.TraceEvent
						( TraceEventType.Verbose, 0
						, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}",
						replyCode );

					if( this.replyReceived.WaitOne( ReplyTimeoutMs ) )
					{
						// A 0xff reply is accepted by the receiver for any waiting code, so the
						// code is checked again here and a mismatch is released and rejected.
						if( this.replyMessage.OpenActivator != replyCode )
						{
							Log.TraceEvent
								( TraceEventType.Error, 0
								, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", this.replyMessage
								, replyCode, this.replyMessage.OpenActivator );
							Console.WriteLine( "{0}", Environment.StackTrace );
							FunctionListRegistryTree.SplitStub( this.replyMessage );
							return null;
						}

						Log.TraceEvent
							( TraceEventType.Verbose, 0
							, "SendMessageWaitReply: Got return message {0}",
							this.replyMessage.ToString() );
						return this.replyMessage;
					}

					StopWaitingForMessage();
					Log.TraceEvent
						( TraceEventType.Error, 0
						, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}",
						replyCode );
				}

				return null;
			}
			catch( Exception ex )
			{
				// Only an open connection is closed and logged; if it already closed, the failure
				// is expected and null is returned quietly.
				if( ExtractBuilder() )
				{
					Log.TraceEvent
						( TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message );
					RebuildImage();

					if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					{
						throw;
					}
				}

				return null;
			}
		}

		// Returns true if the number of available bytes was read. It may reset the connection if it returns false.
		private bool GetBytesAvailable( out uint bytesAvailable )
		{
			bytesAvailable = 0;
			FTDI.FT_STATUS ftStatus;

			// The connection lock keeps the device from being closed between the open check and
			// the driver call.
			lock( FtdiConnection.FtdiLock )
			{
				if( !ExtractBuilder() )
				{
					Log.TraceEvent
						( TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed." );
					return false;
				}

				ftStatus = FtdiConnection.FtdiDevice.GetRxBytesAvailable( ref bytesAvailable );
			}

			if( ftStatus != FTDI.FT_STATUS.FT_OK )
			{
				Log.TraceEvent
					( TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read (error " + ftStatus + ")" );
				// A status failure here closes the connection, unlike ReadBytes, which leaves it
				// open.
				RebuildImage();
				return false;
			}

			return true;
		}

		// Returns true if the read succeeded and false otherwise. It won't reset
		// the connection if it returns false.
		private bool ReadBytes( byte[] buffer, uint bytesToRead, out uint bytesRead )
		{
			bytesRead = 0;
			FTDI.FT_STATUS ftStatus;

			lock( FtdiConnection.FtdiLock )
			{
				if( !ExtractBuilder() )
				{
					Log.TraceEvent
						( TraceEventType.Error, 0, "ReadBytes: Failed to read data as the connection has closed." );
					return false;
				}

				ftStatus = FtdiConnection.FtdiDevice.Read( buffer, bytesToRead, ref bytesRead );
			}

			if( ftStatus != FTDI.FT_STATUS.FT_OK )
			{
				Log.TraceEvent
					( TraceEventType.Error, 0, "ReadBytes: Failed to read data (error " + ftStatus + ")" );
				return false;
			}

			return true;
		}

		// Returns true if all the bytes were read, false otherwise
		private bool ReadAllBytes( byte[] buffer, uint bytesToRead )
		{
			// Wait for the required amount of data to become available
			for( uint bytesAvailable = 0; bytesAvailable < bytesToRead; )
			{
				if( !GetBytesAvailable( out bytesAvailable ) )
				{
					return false;
				}

				if( bytesAvailable < bytesToRead )
				{
					// Blocks with no timeout until the driver signals new bytes; the loop then
					// rechecks the count, since one signal may cover fewer bytes than needed.
					dataAvailable.WaitOne();
				}
			}

			bool readSuccess = ReadBytes( buffer, bytesToRead, out uint bytesRead );

			if( !readSuccess )
			{
				return false;
			}

			// Check if we got the message we expected
			if( bytesRead != bytesToRead )
			{
				Log.TraceEvent
					( TraceEventType.Error, 0, "ReadBytes: Asked for {0} but got {1}",
					bytesToRead, bytesRead );
				return false;
			}

			return true;
		}

		// Returns true if it read the requested bytes, false otherwise
		private bool ReadIntoCircularBuffer( byte[] circularBuffer, ref uint endIndex, uint bytesToRead )
		{
			// The 256-byte scratch and ring sizes match the one-byte length field: at most 255
			// data bytes plus header and CRC per read.
			byte[] bytes = new byte[256];

			// Read in the data
			if( !ReadAllBytes( bytes, bytesToRead ) )
			{
				return false;
			}

			// Copy it into our ring buffer
			for( uint i = 0; i < bytesToRead; ++i )
			{
				circularBuffer[endIndex] = bytes[i];
				IncrementIndex( ref endIndex, 256 );
			}

			return true;
		}

		// Copies a chunk of the circular buffer into an array
		private static void CopyFromCircularBuffer( byte[] circularBuffer, uint startIndex, byte[] destination
		                                          , uint count )
		{
			for( int i = 0; i < ( int ) count; ++i )
			{
				destination[i] = circularBuffer[startIndex];
				IncrementIndex( ref startIndex, 256 );
			}
		}

		private bool ValidHeaderInCircularBuffer( byte[] circularBuffer, uint startIndex, out uint messageLength )
		{
			messageLength = 0;

			// Frame layout: 0x02 start code, message type, length, then length data bytes and one
			// CRC byte.
			if( circularBuffer[startIndex] != 0x02 )
			{
				Log.TraceEvent
					( TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid start code." );
				return false;
			}

			// Move past the start code
			IncrementIndex( ref startIndex, 256 );

			byte messageType = circularBuffer[startIndex];

			if( !PackageProviderRegistryTree.UpdateStream( messageType ) )
			{
				Log.TraceEvent
					( TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}",
					messageType );
				return false;
			}

			// Move on to the length
			IncrementIndex( ref startIndex, 256 );
			messageLength = circularBuffer[startIndex];

			// The length must be allowed for this message type, which stops a corrupt length byte
			// from making the loop read a huge or wrong amount.
			if( !PackageProviderRegistryTree.SelectAction( messageType, circularBuffer[startIndex] ) )
			{
				Log.TraceEvent
					( TraceEventType.Warning, 0
					, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}",
					messageLength, messageType );
				return false;
			}

			return true;
		}

		// Reads off the message, and checks the CRC
		private bool CreateMessageFromCircularBuffer
			( byte[] circularBuffer, uint startIndex, out FunctionListRegistryTree message )
		{
			message = FunctionListRegistryTree.ListMemory();

			// Read the start code, message type, and length
			CopyFromCircularBuffer( circularBuffer, startIndex, message.DetachDrive, 3 );
			AdvanceIndex( ref startIndex, 3, 256 );

			// Read the data and the CRC
			CopyFromCircularBuffer( circularBuffer, startIndex, message.DeleteSolution, message.CopyNetwork + 1u );

			// Check the CRC
			if( !message.UncheckReference() )
			{
				Log.TraceEvent
					( TraceEventType.Error, 0,
					"CreateMessageFromCircularBuffer: Message failed CRC. Message type {0:x2} length {1}",
					message.OpenActivator, message.CopyNetwork );
				FunctionListRegistryTree.SplitStub( message );
				message = null;
				return false;
			}

			return true;
		}

		/* Sends the message off to the correct place. Also resets the expectation that a message has been
		 * returned, so the caller can send another message quickly
		 */
		private void HandleRxMessage( FunctionListRegistryTree message )
		{
			// Code 0xff counts as a reply to any pending command, but only while something is
			// waiting (nonzero code), so stray 0xff messages fall through.
			if( message.OpenActivator == this.messageCodeToWaitFor
			    || ( this.messageCodeToWaitFor != 0
			         && message.OpenActivator == 0xff ) )
			{
				// Cleared before signalling so a later message with the same code is not taken as
				// a second reply.
				StopWaitingForMessage();
				this.replyMessage = message;
				this.replyReceived.Set();
			}
			else if( !firmwareUpdateMode )
			{
				// Code 0x90 is not logged at verbose level.
				if( message.OpenActivator != 0x90 )
				{
					Log.TraceEvent( TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}"
					              , message );
				}

				// Only bother handling the message if the handler is defined, otherwise just ignore it
				if( messageHandlers.ContainsKey( message.OpenActivator ) )
				{
					EmulatorOptionsRegistryTree messageHandler = messageHandlers[message.OpenActivator];

					if( messageHandler != null )
					{
						try
						{
							messageHandler( message );
						}
						catch( Exception ex )
						{
							Log.TraceEvent
								( TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}",
								ex );

							if( ProcessUtil.UnhandledExceptionsTerminateProcess )
							{
								throw;
							}
						}
					}
				}
				else
				{
					Log.TraceEvent
						( TraceEventType.Information, 0,
						"HandleRxMessage: Unexpected message code: 0x{0:x2}", message.OpenActivator );
					FunctionListRegistryTree.SplitStub( message );
				}
			}
			else
			{
				Log.TraceEvent
					( TraceEventType.Error, 0,
					"HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update",
					message.OpenActivator );
				FunctionListRegistryTree.SplitStub( message );
			}
		}

		private void ReceiveMessages()
		{
			byte[]       data              = new byte[256];
			uint         dataEndIndex      = 0;
			// Number of valid bytes in our buffer, starting from dataStartIndex (inclusive).
			// ie we want to count from dataStartIndex to dataStartIndex + bytesAvailable
			uint         bytesAvailable    = 0;
			uint         dataStartIndex    = 0;

			while( true )
			{
				// We need to reliably read the header which is Message Type + Length + Start Code
				// Make sure there's enough room
				if( bytesAvailable < 3 )
				{
					uint bytesToRead = 3 - bytesAvailable;

					bool readSuccess = ReadIntoCircularBuffer( data, ref dataEndIndex, bytesToRead );

					if( !readSuccess )
					{
						return;
					}

					bytesAvailable += bytesToRead;
				}

				uint   messageLength;
				bool   validHeader = ValidHeaderInCircularBuffer( data, dataStartIndex, out messageLength );

				// Resynchronise by dropping one byte and re-parsing from the next; e.g. junk,
				// 0x02, type, length costs one pass per junk byte.
				if( !validHeader )
				{
					// The first byte is corrupt, remove it from the count and start another search cycle.
					IncrementIndex( ref dataStartIndex, 256 );
					bytesAvailable--;
					continue;
				}

				// Now we know how much to read to get the whole message (data + CRC)
				uint extraBytesRequired = messageLength + 3 + 1 > bytesAvailable
					? messageLength + 3 + 1 - bytesAvailable
					: 0;

				bool read = extraBytesRequired == 0
				            || ReadIntoCircularBuffer( data, ref dataEndIndex, extraBytesRequired );

				if( !read )
				{
					return;
				}

				// The body is read before the CRC is checked, so bytes after a bad start byte are
				// already buffered when the loop resumes one byte on.
				bytesAvailable += extraBytesRequired;

				// Now we can read the rest of the message
				FunctionListRegistryTree rxMessage;
				bool validMessage = CreateMessageFromCircularBuffer( data, dataStartIndex, out rxMessage );

				if( !validMessage )
				{
					// The first byte is corrupt, remove it from the count and start another search cycle.
					IncrementIndex( ref dataStartIndex, 256 );
					bytesAvailable--;
					continue;
				}

				// Handle the message, so we can continue reading
				HandleRxMessage( rxMessage );

				// Move the buffer along to discard this message (data + header + CRC)
				uint bytesToSkip = messageLength + 3 + 1;
				AdvanceIndex( ref dataStartIndex, bytesToSkip, 256 );
				bytesAvailable -= bytesToSkip;
			}
		}

		/// <summary>
		/// Any failure in the loop ends the thread after closing the connection; a normal return
		/// happens when a read fails.
		/// </summary>
		private void ReceiverThread()
		{
			StoreEventArgsStubLoader.QuoteOptions();

			try
			{
				ReceiveMessages();
			}
			catch( Exception ex )
			{
				Log.TraceEvent( TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex );

				try
				{
					if( ExtractBuilder() )
					{
						RebuildImage();
					}
				}
				catch( Exception ex2 )
				{
					Log.TraceEvent
						( TraceEventType.Error, 0,
						"ReceiverThread: Trying to close after error failed because: {0}", ex2 );

					if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					{
						throw;
					}
				}

				if( ProcessUtil.UnhandledExceptionsTerminateProcess )
				{
					throw;
				}
			}
		}

		private static void IncrementIndex( ref uint index, uint bufferSize )
		{
			index++;
			// Wraps the index at the ring size, so 255 becomes 0.
			index %= bufferSize;
		}

		private static void AdvanceIndex( ref uint index, uint count, uint bufferSize )
		{
			index += count;
			index %= bufferSize;
		}

		// Stop listening for a message
		private void StopWaitingForMessage()
		{
			this.messageCodeToWaitFor = 0;
		}
	}
}
