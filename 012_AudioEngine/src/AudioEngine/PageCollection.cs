/*
 * A pooled buffer for one received message: a fixed 16384-byte array with a BinaryReader over it
 * that yields little-endian typed values in sequence. ToggleCommand takes an instance from the
 * shared pool and attaches its source, the raw array is filled through SortXmlFile with
 * MessageSize recording how many bytes are valid, and the typed read methods consume bytes in the
 * order they were written. RemovePartition hands the instance back and keeps a count of
 * outstanding messages to flag leaks or double returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
	internal class PageCollection : IMemoryPoolable
    {
        public const int firstLog = 16384;

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("AudioEngine.PageCollection");
        private static readonly MemoryPool<PageCollection> Pool = new MemoryPool<PageCollection>(true);
        private readonly byte[] buffer;

        private readonly BinaryReader reader;
        private readonly StringBuilder stringBuilder;
        private IRxMessageSource source;
        private int commandNum;
        private int messageSize;
        /// <summary>
        /// Messages handed out minus messages returned, updated with Interlocked so concurrent
        /// callers do not lose counts.
        /// </summary>
        private static int allocatedCount = 0;

        public PageCollection()
		{
			buffer = new byte[firstLog];
			MessageSize = 0;

			// The stream spans the whole array rather than just MessageSize, so reads past the
			// valid bytes return leftover data until the array end, where they throw
			// EndOfStreamException.
			reader = new BinaryReader(new MemoryStream(buffer));
			reader.BaseStream.Position = 0;

			stringBuilder = new StringBuilder(128);
		}

		public static PageCollection ToggleCommand(IRxMessageSource messageSource)
		{
            System.Threading.Interlocked.Increment(ref allocatedCount);

            PageCollection memory = Pool.Get();

            memory.source = messageSource;

			return memory;
		}

        public static void RemovePartition(PageCollection message)
		{
			Pool.Free(message);

            System.Threading.Interlocked.Decrement(ref allocatedCount);

            // Checked after the decrement: e.g. 17 still outstanding logs a warning, and -1 means
            // a message was returned more often than it was taken.
            if (allocatedCount > 16)
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
            }
            else if (allocatedCount < 0)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated."); 
            }
        }
        
        public void Reset()
		{
			MessageSize = 0;
			reader.BaseStream.Position = 0;
            source = null;
		}

		public void Free()
		{
			// Nothing to free here
		}

		public IRxMessageSource EnableDeployment
		{
			get
            {
                return source;
            }
		}

		public byte[] SortXmlFile
		{
			get
            {
                return buffer;
            }
		}

		public int CommandNum
		{
			get
            {
                return commandNum;
            }
			
            internal set
            {
                commandNum = value;
            }
		}

		internal int MessageSize
		{
			get
            {
                return messageSize;
            }
			
            set
            {
                messageSize = value;
            }
		}

		/// <summary>
		/// Bytes left unread; e.g. MessageSize 20 after four ViewForm calls (16 bytes) gives 4, and
		/// it goes negative once reads run past MessageSize.
		/// </summary>
		public int InsertDomain
		{
			get
            {
                return (int)(MessageSize - reader.BaseStream.Position);
            }
		}

		public void DisconnectStream(int count)
		{
			reader.BaseStream.Position += count;
		}

		public bool DeploySelection()
		{
            return reader.ReadBoolean();
		}

		public byte OrderEditor()
		{
            return reader.ReadByte();
		}

		public UInt16 EditTeltanex()
		{
            return reader.ReadUInt16();
		}

		public int ViewForm()
		{
            return reader.ReadInt32();
		}

		public UInt32 ReplaceDeployment()
		{
            return reader.ReadUInt32();
		}

		public UInt64 CloneConfig()
		{
            return reader.ReadUInt64();
		}

		/// <summary>
		/// values must have room for count entries; a count of zero or less reads nothing.
		/// </summary>
		public void CleanLine(int count, uint[] values)
		{
			for (uint i = 0; i < count; i++)
			{
                values[i] = reader.ReadUInt32();
			}
		}

		public void SortStore(int count, ushort[] values)
		{
			for (uint i = 0; i < count; i++)
			{
                values[i] = reader.ReadUInt16();
			}
		}

		public void RegisterEmulator(int count, byte[] values)
		{
			for (uint i = 0; i < count; i++)
			{
                values[i] = reader.ReadByte();
			}
		}

		public float PrintPane()
		{
            return reader.ReadSingle();
		}

		public double InsertView()
		{
            return reader.ReadDouble();
		}

		/// <summary>
		/// Reads bytes up to a zero terminator, which is consumed but not returned; each byte
		/// becomes the char with the same code, so multi-byte encodings are not decoded, and with
		/// no zero before the array end it throws EndOfStreamException.
		/// </summary>
		public string JoinTreeNode()
		{
            stringBuilder.Clear();
            
            byte b;
			while ((b = reader.ReadByte()) != 0)
			{
				stringBuilder.Append((Char)b);
			}

			return stringBuilder.ToString();
		}
	}
}
