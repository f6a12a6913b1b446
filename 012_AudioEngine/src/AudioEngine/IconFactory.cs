/*
 * Wraps a fixed 16384-byte receive buffer that callers take from a shared pool with
 * ReplaceDeployment and must hand back with UncheckEmulator. The first 8 bytes are a header read
 * as two ints at offsets 0 and 4. The rest is a payload read in sequence by a BinaryReader that
 * starts just after the header, so the typed read methods must be called in the order the message
 * was laid out. Reset rewinds to the payload start, and PrintWindow exposes the raw array.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Response message class for AudioEngine. Provides access to the received message.
    /// </summary>
    public class IconFactory : Utils.SymbolFactoryAspectToken
    {
        // Size of buffer should be large enough to fit any message
        private const int BufferSize = 16384;
        private const int UintSize = 4;         // Number of bytes in a uint
        private const int HeaderSize = 8;            // Size of the message header

        private readonly byte[]         buffer;
        private readonly BinaryReader   reader;
        
        // Helper array to convert 4 bytes to an int
        private readonly int[]          intConverter;

        // Re-used string builder for efficient extraction of strings from message
        private readonly StringBuilder  stringBuilder;
	    private static readonly SeverityTraceSource             trace = new SeverityTraceSource("AudioEngine.IconFactory", true);
	    private static readonly Utils.ResourceListAspectToken<IconFactory>   pool = new Utils.ResourceListAspectToken<IconFactory>();
	    /// <summary>
	    /// Shared by all threads; it counts messages out of the pool, rising in ReplaceDeployment
	    /// and falling in UncheckEmulator.
	    /// </summary>
	    private static int allocatedCount = 0;

        public static IconFactory ReplaceDeployment()
	    {
	        System.Threading.Interlocked.Increment(ref allocatedCount);
	        return pool.ReduceSelection();
	    }

	    /// <summary>
	    /// Puts the message back before lowering the count. It then warns when more than 16 are
	    /// still out and reports an error when the count drops below zero, which happens only when
	    /// there have been more returns than takes.
	    /// </summary>
	    public static void UncheckEmulator(IconFactory message)
	    {
	        pool.PublishClient(message);
	        System.Threading.Interlocked.Decrement(ref allocatedCount);

	        if (allocatedCount > 16)
	        {
	            trace.TraceEvent(TraceEventType.Warning, 0,
	                "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
	        }
	        else if (allocatedCount < 0)
	        {
	            trace.TraceEvent(TraceEventType.Error, 0,
	                "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
	        }
	    }

        public IconFactory()
        {
            buffer   = new byte[BufferSize];
            reader    = new BinaryReader(new MemoryStream(buffer));

            // Get stream pointer set to point to start of raw
            reader.BaseStream.Position = HeaderSize;

            intConverter = new int[1];
            
            stringBuilder = new StringBuilder(128);
        }

        public void Reset()
        {
            // Reset stream to start
            reader.BaseStream.Position = HeaderSize;
        }

        public void Free()
        {
        }

        public int ListPane
        {
            get {
                return HeaderSize;
            }
        }

        /// <summary>
        /// Payload capacity: 16384 minus the 8-byte header, which is 16376 bytes.
        /// </summary>
        public int Exit
        {
            get {
                return BufferSize - HeaderSize;
            }
        }

        public byte[] PrintWindow {
            get {
                return buffer;
            }
        }

        /// <summary>
        /// Copies bytes 0 to 3 into the one-element int array, so the header is read in host byte
        /// order, while payload reads go through BinaryReader, which is little-endian.
        /// </summary>
        public int CloneMenu {
            get {
                Buffer.BlockCopy(buffer, 0, intConverter, 0, UintSize);
                return intConverter[0];
            }
        }
        public int SaveContext {
            get {
                Buffer.BlockCopy(buffer, UintSize, intConverter, 0, UintSize);
                return intConverter[0];
            }
        }

        public bool ToggleMethod()
        {
            return reader.ReadBoolean();
        }

        public byte ViewCondition()
        {
            return reader.ReadByte();
        }

        public ushort ClearPath()
        {
            return reader.ReadUInt16();
        }

        public int DeployIcon()
        {
            return reader.ReadInt32();
        }
        
        public uint ResolveServer()
        {
            return reader.ReadUInt32();
        }

        public ulong ToggleControl()
        {
            return reader.ReadUInt64();
        }

        /// <summary>
        /// Reads count values in sequence into values, which must hold at least count elements, as
        /// in the two methods below. A zero or negative count reads nothing, because the uint index
        /// is compared with count as a long.
        /// </summary>
        public void AttachPage(int count, uint [] values)
        {
            for( uint i = 0; i < count; ++i)
            {
                values[i] = reader.ReadUInt32();
            }
        }

        public void JoinSymbol(int count, ushort [] values)
        {
            for( uint i = 0; i < count; ++i)
            {
                values[i] = reader.ReadUInt16();
            }
        }

        public void AttachRegistry(int count, byte [] values)
        {
            for( uint i = 0; i < count; ++i)
            {
                values[i] = reader.ReadByte();
            }
        }

        public float ToggleDirectory()
        {
            return reader.ReadSingle();
        }

        public double ConnectPlugin()
        {
            return reader.ReadDouble();
        }

        /// <summary>
        /// Reads bytes up to a zero terminator, which is consumed but not appended, and maps each
        /// byte directly to a char. With no terminator the reader runs to the buffer end and throws
        /// EndOfStreamException.
        /// </summary>
        public string SaveSelection()
        {
            stringBuilder.Clear();
            byte temp;
            while( (temp = reader.ReadByte()) != 0 )
            {
                stringBuilder.Append( (char) temp );
            }
            return stringBuilder.ToString();
        }
    }
}
