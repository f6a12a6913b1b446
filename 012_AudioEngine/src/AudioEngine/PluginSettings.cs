/*
 * Provides a pooled, fixed-size receive buffer read in sequence through a BinaryReader.
 * ToggleControl takes a message from the pool and records its source. The typed read methods all
 * advance one shared stream position. UpdateServer returns the message to the pool. A process-wide
 * count of messages taken but not returned is kept so that leaks or extra returns get traced.
 */
namespace AudioEngine
{
	using System.IO;
	using System.Text;
	using System.Diagnostics;
	using System.Threading;
	
	using PRIRORA.UtilsLib.MemoryPool;
	using PRIRORA.AudioEngineLib;

	using PRIRORA.Severity;

	internal class PluginSettings : IMemoryPoolable
	{

		/// <summary>
		/// Buffer size is 16384 bytes and never grows, so reading past its end throws
		/// EndOfStreamException.
		/// </summary>
		public const int nextReason = 1024 * 16;

		static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.PluginSettings");
		static readonly MemoryPool<PluginSettings> pool = new MemoryPool<PluginSettings>(true);
		/// <summary>
		/// Incremented in ToggleControl and decremented in UpdateServer with Interlocked; it is
		/// shared across all instances and threads.
		/// </summary>
		private static int allocatedCount = 0;

		private readonly byte[] buffer; 
		private readonly BinaryReader reader;
		private readonly StringBuilder stringBuilder;

		public PluginSettings()
		{
			buffer = new byte[nextReason];
			MessageSize = 0;
			reader = new BinaryReader(new MemoryStream(buffer));
			reader.BaseStream.Position = 0;

			stringBuilder = new StringBuilder(128);
		}

		public static PluginSettings ToggleControl(IRxMessageSource source)
		{
			Interlocked.Increment(ref allocatedCount);
			PluginSettings result = pool.Get();

			result.messageSource = source;

			return result;
		}

		public static void UpdateServer(PluginSettings message)
		{
			pool.Free(message);
			Interlocked.Decrement(ref allocatedCount);

			// More than 16 outstanding messages traces a leak warning, and a count below zero
			// traces an error for extra returns.
			if (allocatedCount > 16)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
			}
			else 
				if (allocatedCount < 0)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
			}
		}

		private IRxMessageSource messageSource;
		private int commandNum;

		int messageSize; 


		/// <summary>
		/// CommandNum and the buffer's bytes are left as they were.
		/// </summary>
		public void Reset()
		{
			MessageSize = 0;
			reader.BaseStream.Position = 0;

			messageSource = null;
		}


		public void Free()
		{
		}


		public IRxMessageSource NavigateForm { get { return messageSource; } }


		public byte[] DisableOutline
		{
			// Returns the backing array itself, so bytes written into it are exactly what the read
			// methods then return.
			get { return buffer; }
		}

		public int CommandNum
		{
			get { return commandNum; }
			internal set { commandNum = value; }
		}


		internal int MessageSize
		{
			get { return messageSize; }
			set { messageSize = value; }
		}

		public int ReplacePage
		{
			// Bytes left to read. For example, MessageSize 20 after reading a uint and a bool
			// (position 5) gives 15. Reads are bounded only by the buffer, so this goes negative
			// if they run past MessageSize.
			get { return MessageSize - (int)reader.BaseStream.Position; }
		}
		
		public void SplitStub(int count)
		{
			reader.BaseStream.Position += count;
		}

		public bool FormatProject()
		{
			return reader.ReadBoolean();

		}

		public byte QuoteDockingPane()
		{
			return reader.ReadByte();
		}

		public ushort AttachOptions()
		{
			return reader.ReadUInt16();
		}

		public int SplitPackage()
		{
			return reader.ReadInt32();
		}

		public uint SaveEditor()
		{
			return reader.ReadUInt32();
		}

		public ulong FindContext()
		{
			return reader.ReadUInt64();
		}

		public void OrderDevice(int count, uint[] values)
		{
			for (uint index = 0; index < count; index++)
				values[index] = reader.ReadUInt32();
		}

		public void ResolveTreeNode(int count, ushort[] values)
		{
			for (uint index = 0; index < count; index++)
				values[index] = reader.ReadUInt16();
		}

		public void ProcessSymbol(int count, byte[] values)
		{
			for (uint index = 0; index < count; index++)
				values[index] = reader.ReadByte();
		}

		public float IncreaseStream()
		{
			return reader.ReadSingle();
		}

		public double RegisterOutline()
		{
			return reader.ReadDouble();
		}

		public string TestMemory()
		{
			stringBuilder.Clear();

			byte charByte;
			// Reads single bytes up to a zero terminator, which is consumed but not appended. Each
			// byte becomes one char, so multi-byte text is not decoded. The StringBuilder is
			// reused on every call.
			while ((charByte = reader.ReadByte()) != 0)
			{
				stringBuilder.Append((char)charByte);
			}
			return stringBuilder.ToString();
		}
	}
}
