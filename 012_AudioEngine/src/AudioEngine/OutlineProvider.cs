/*
 * Pooled, reusable received message: each instance owns a fixed byte buffer that a BinaryReader
 * parses in place, and the typed read helpers advance one shared read position. FindServer takes
 * an instance from the pool and binds the source that produced the message. CloseTextFile hands
 * the instance back. A static counter of messages taken and not returned is used to log a leak
 * warning or an over-return error. Reset clears the size, read position and source so a recycled
 * instance starts empty.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
    internal class OutlineProvider : IMemoryPoolable
    {
        /// <summary>
        /// Fixed capacity in bytes; the buffer never grows, so a message must fit in 16384 bytes.
        /// </summary>
        public const int wrapperAvailable = 16384;

        private readonly byte[] buffer;
        private readonly BinaryReader reader;
        private readonly StringBuilder stringBuilder;
        private IRxMessageSource source;
        private int commandNum;
        private int messageSize;

        public OutlineProvider()
        {
            buffer = new byte[wrapperAvailable];
            MessageSize = 0;
            // The reader wraps the same array exposed by SplitPackage, so bytes placed there are
            // parsed directly without copying.
            reader = new BinaryReader(new MemoryStream(buffer));
            reader.BaseStream.Position = 0;
            stringBuilder = new StringBuilder(128);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.OutlineProvider");

        private static readonly MemoryPool<OutlineProvider> pool = new MemoryPool<OutlineProvider>(true);
        private static int outstandingCount = 0;

        public static OutlineProvider FindServer(IRxMessageSource source)
        {
            // Counted before taking from the pool, so outstandingCount equals messages handed out
            // minus messages returned.
            Interlocked.Increment(ref outstandingCount);

            OutlineProvider message = pool.Get();
            message.source = source;

            return message;
        }

        public static void CloseTextFile(OutlineProvider message)
        {
            pool.Free(message);

            Interlocked.Decrement(ref outstandingCount);
            // More than 16 outstanding suggests callers are not returning messages; a negative
            // count means some instance was returned more than once or never taken.
            if (outstandingCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", outstandingCount);
            }
            else if (outstandingCount < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        public void Reset()
        {
            MessageSize = 0;
            // Rewinding is required: otherwise a reused instance would continue reading from where
            // its previous message stopped.
            reader.BaseStream.Position = 0;
            source = null;
        }

        public void Free() { }

        #region Public Functions

        /// <summary>
        /// Retrieve a reference to the IRxMessageSource that created us. Use this
        /// to send responses back to them.
        /// </summary>
        public IRxMessageSource ViewPage => source;

        /// <summary>
        /// Retrieve a reference to the raw, unparsed message data.
        /// </summary>
        public byte[] SplitPackage => buffer;

        /// <summary>
        /// Retrieve the command code.
        /// </summary>
        public int CommandNum { get => commandNum; internal set => commandNum = value; }

        /// <summary>
        /// Retrieve the length of the message.
        /// </summary>
        internal int MessageSize { get => messageSize; set => messageSize = value; }

        /// <summary>
        /// Returns the number of bytes unparsed from the message.
        /// </summary>
        public int UncheckImage => (int)(MessageSize - reader.BaseStream.Position);

        #endregion

        #region Message Reading Helper Functions

        /// <summary>
        /// Skips count bytes by moving the position; no data is read or checked.
        /// </summary>
        public void UnregisterActivator(int count)
        {
            reader.BaseStream.Position += count;
        }

        public bool RebuildQueue()
        {
            return reader.ReadBoolean();
        }

        public byte DisposeNode()
        {
            return reader.ReadByte();
        }

        public ushort SelectActivity()
        {
            return reader.ReadUInt16();
        }

        public int ConnectPane()
        {
            return reader.ReadInt32();
        }

        public uint AttachDisk()
        {
            return reader.ReadUInt32();
        }

        public ulong CleanContext()
        {
            return reader.ReadUInt64();
        }

        /// <summary>
        /// Reads count consecutive 32-bit values, little-endian as BinaryReader always is, into
        /// values from index 0; values must hold at least count entries.
        /// </summary>
        public void IncreaseMethod(int count, uint[] values)
        {
            for (uint i = 0; i < count; i++)
            {
                values[i] = reader.ReadUInt32();
            }
        }

        public void RegisterRegistry(int count, ushort[] values)
        {
            for (uint i = 0; i < count; i++)
            {
                values[i] = reader.ReadUInt16();
            }
        }

        public void PublishMenuItem(int count, byte[] values)
        {
            for (uint i = 0; i < count; i++)
            {
                values[i] = reader.ReadByte();
            }
        }

        public float CloseSymbol()
        {
            return reader.ReadSingle();
        }

        public double SplitBookmark()
        {
            return reader.ReadDouble();
        }

        /// <summary>
        /// Reads a zero-terminated string, turning each byte into one char; the terminator is
        /// consumed but not included. Bytes 0x41 0x42 0x00 give "AB" and advance the position by 3.
        /// </summary>
        public string GenerateAspect()
        {
            // The shared builder is cleared and reused so each call does not allocate a new one.
            stringBuilder.Clear();
            byte value;

            while ((value = reader.ReadByte()) != 0)
            {
                stringBuilder.Append((char)value);
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
