using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
	/// <summary>
	/// Holds default filter settings; CopyConnection restores every field to its default, so a
	/// reused instance needs no new allocation.
	/// </summary>
	internal class ToolbarStream			
	{
		public double outputCollection;
		public double childWrapper;
		public double previousLine;
		public int logCollection;
		public float cancelDisposed;
		public float[] queryPosition;
		public float wrapperLength;
		public double uriList;

		public ToolbarStream()
		{
			CopyConnection();
		}

		public void CopyConnection()
		{
			outputCollection = 0.0;
			// Default rate is 44100.0; the other numeric fields start at zero except
			// cancelDisposed, which starts at 1.
			childWrapper = 44100.0;
			previousLine = 0.0;
			logCollection = 0;
			cancelDisposed = 1f;
			// A fresh five-element array replaces any earlier one, so callers holding the old
			// array keep their old values.
			queryPosition = new float[5];
			for(int i = 0; i < 5; i++)
				queryPosition[i] = 0f;
			wrapperLength = 0f;
			uriList = 0.0;
		}
	}

	/// <summary>
	/// Pooled reader over a fixed 16384-byte buffer, and every instance in use should be handed
	/// back through FormatTextFile.
	/// </summary>
	internal class BookmarkSet : IMemoryPoolable
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource cancelDisposed = new PRIRORA.Severity.SeverityTraceSource("AudioEngine.BookmarkSet");
		private static readonly MemoryPool<BookmarkSet> childUserData = new MemoryPool<BookmarkSet>(true);

		/// <summary>
		/// Buffer capacity in bytes, so MessageSize and the read position should stay within
		/// 0..16384.
		/// </summary>
		public const int queryPosition = 16384; 

		private readonly byte[] wrapperLength;
		private readonly BinaryReader uriList;
		private readonly StringBuilder idCollection;
		/// <summary>
		/// Process-wide count of messages taken from the pool and not yet returned, shared by all
		/// threads through Interlocked.
		/// </summary>
		private static int messageCount = 0;

		private IRxMessageSource currentLog;
		private int outputDisposed;
		private int captionList;

		public BookmarkSet()
		{
			wrapperLength = new byte[queryPosition];
			MessageSize = 0;
			// The reader wraps the buffer itself, so bytes written into OrderFunction can be read
			// without copying.
			uriList = new BinaryReader( new MemoryStream(wrapperLength) );
			uriList.BaseStream.Position = 0;

			idCollection = new StringBuilder(128);
		}


		/// <summary>
		/// Get a new <b>BookmarkSet</b> from the pool for receiving a message.
		/// </summary>
		/// <param name="outputCollection"><b>IRxMessageSource</b> reference that allocated the message.</param>
		/// <returns>A <b>BookmarkSet</b> instance from the pool.</returns>
		public static BookmarkSet InsertPackage( IRxMessageSource outputCollection )
		{
			// The count goes up before Get, so it reflects every caller holding a message,
			// including one still being set up.
			Interlocked.Increment(ref messageCount);
			BookmarkSet message = childUserData.Get();
			message.currentLog = outputCollection;
			return message;
		}


		/// <summary>
		/// Return an <b>BookmarkSet</b> to the pool.
		/// </summary>
		public static void FormatTextFile( BookmarkSet outputCollection )
		{
			// The message is freed before the count drops, so the caller should not touch it after
			// this call.
			childUserData.Free(outputCollection);
			Interlocked.Decrement(ref messageCount);

			// This reads the shared count without Interlocked, so under concurrent traffic the
			// logged number can be slightly stale; more than 16 outstanding triggers the leak
			// warning.
			if(messageCount > 16)
				cancelDisposed.TraceEvent(
					TraceEventType.Warning,
					0,
					"Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?",
					messageCount);
			else if(messageCount < 0)
				cancelDisposed.TraceEvent(
					TraceEventType.Error,
					0,
					"More RxMessages returned than have been allocated. Someone is returning messages they have not allocated." );
		}

		/// <summary>
		/// Don't call this directly, it's part of the IMemoryPoolable interface implementation.
		/// </summary>
		public void Reset()
		{
			// Clearing the size, position and source means a pooled message never exposes the
			// previous message's length or origin, although the buffer bytes themselves are not
			// cleared.
			MessageSize = 0;
			uriList.BaseStream.Position = 0;
			currentLog = null;
		}

		/// <summary>
		/// Don't call this directly, it's part of the IMemoryPoolable interface implementation.
		/// </summary>
		public void Free()
		{
		}

		/// <summary>
		/// Gets the source of this message.
		/// </summary>
		public IRxMessageSource ResolveStub
		{
			get { return currentLog; }
		}

		/// <summary>
		/// Gets the byte-encoded data of this message.
		/// </summary>
		public byte[] OrderFunction
		{
			get { return wrapperLength; }
		}

		/// <summary>
		/// Gets the command number of this message.
		/// </summary>
		public int CommandNum
		{
			get { return outputDisposed; }
			internal set { outputDisposed = value; }
		}

		internal int MessageSize
		{
			get { return captionList; }
			set { captionList = value; }
		}

		/// <summary>
		/// Reports the number of unread bytes.
		/// </summary>
		public int EnableSelection 
		{
			// Unread bytes are MessageSize minus the position, for example 40 - 12 = 28; it goes
			// negative if reads run past MessageSize.
			get { return MessageSize - (int)uriList.BaseStream.Position;  }
		}

		/// <summary>
		/// Jump forwards/backwards the specified number of bytes.
		/// Specifying negative 'count' will jump backwards.
		/// </summary>
		/// <param name="outputCollection">How many bytes to jump.</param>
		public void InsertToolbox(int outputCollection)
		{
			// There is no range check; a jump before zero throws from the stream, while one past
			// the end only shows up on the next read.
			uriList.BaseStream.Position += outputCollection;
		}

		/// <summary>
		/// Reads a boolean value from the current read position and advances the read position by one byte.
		/// </summary>
		/// <returns>The next byte from the current stream as a Boolean value.</returns>
		public bool ConnectPage()
		{
			return uriList.ReadBoolean();
		}

		/// <summary>
		/// Reads the next byte from the current read position and advances the read position by one byte.
		/// </summary>
		/// <returns>The next byte from the stream.</returns>
		public byte ExitServer()
		{
			return uriList.ReadByte();
		}

		/// <summary>
		/// Reads the next two bytes from the current read position and advances the read position by two bytes..
		/// </summary>
		/// <returns>A 16-bit unsigned integer read from the stream.</returns>
		public ushort GenerateControl()
		{
			return uriList.ReadUInt16();
		}

		/// <summary>
		/// Reads the next four bytes from the current read position and advances the read position by four bytes.
		/// </summary>
		/// <returns>A 32-bit signed integer read from the stream.</returns>
		public int ShowEmulator()
		{
			return uriList.ReadInt32();
		}

		/// <summary>
		/// Reads the next four bytes as an unsigned integer from the current read position and advances the read position by four bytes.
		/// </summary>
		/// <returns>A 32-bit unsigned integer read from the stream.</returns>
		public uint CleanDatabase()
		{
			return uriList.ReadUInt32();
		}


		/// <summary>
		/// Reads the next eight bytes as an unsigned integer from the current read position and advances the read position by eight bytes.
		/// </summary>
		/// <returns>A 64-bit unsigned integer read from the stream.</returns>
		public ulong ExtractAction()
		{
			return uriList.ReadUInt64();
		}

		/// <summary>
		/// Reads a block of unsigned 32-bit values and advances the read position by 'count' values.
		/// </summary>
		/// <param name="outputCollection">The number of values to read.</param>
		/// <param name="childWrapper">Array to be filled with the read values.</param>
		public void AttachFile( int outputCollection, uint[] childWrapper )
		{
			// Reads go straight into the array, so it must hold at least outputCollection
			// elements; a count of zero or less reads nothing.
			for ( uint y = 0 ; y < outputCollection ; y++ )
			{
				childWrapper[ y ] = uriList.ReadUInt32();
			}
		}
		/// <summary>
		/// Reads 16 bit unsigned values and stores them in the provided array
		/// </summary>
		/// <param name="outputCollection">The lenth of the array to be filled</param>
		/// <param name="childWrapper">The array</param>
		public void ToggleClient( int outputCollection, ushort[] childWrapper )
		{
			for ( uint y = 0 ; y < outputCollection ; y++ )
			{
				childWrapper[ y ] = uriList.ReadUInt16();
			}
		}

		/// <summary>
		/// Reads 8 bit values and stores them in the given array.
		/// </summary>
		/// <param name="outputCollection">The length of data being read.</param>
		/// <param name="childWrapper">The array to be filled with the read values.</param>
		public void BatchBuildCommand( int outputCollection, byte[] childWrapper )
		{
			for ( uint y = 0 ; y < outputCollection ; y++ )
			{
				childWrapper[ y ] = uriList.ReadByte();
			}
		}
		
		/// <summary>
		/// Reads a 4-byte floating point value from the current read position and advances the read position by four bytes.
		/// </summary>
		/// <returns>A 4-byte floating point value read from the stream.</returns>
		public float FormatXmlFile()
		{
			return uriList.ReadSingle();
		}

		/// <summary>
		/// Reads an 8-byte floating point value from the current read position and advances the read position by eight bytes.
		/// </summary>
		/// <returns>An 8-byte floating point value read from the stream.</returns>
		public double ExtractDialog()
		{
			return uriList.ReadDouble();
		}

		/// <summary>
		/// Reads ASCII chars until a null-terminator is read, advancing the read position by null-terminator + 1 bytes.
		/// </summary>
		/// <returns>A ASCII string stream.</returns>
		public string SearchClient()
		{
			idCollection.Clear();
			byte b;
			// A string is ended only by a zero byte, and if none appears before the end of the
			// buffer, ReadByte throws EndOfStreamException.
			while( (b = uriList.ReadByte()) != 0 )
				idCollection.Append((char)b);
			return idCollection.ToString();
		}
	}
}
