using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib.MemoryPool;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Messages from DSPs are wrapped in an RxMessage.
    /// Rx Messages are pooled to minimise GC overhead. Maximum MTU is currently 16K on 483/484
    /// and all memories are preallocated to that MTU.
    /// </summary>
    internal class QueueLoader : IMemoryPoolable
    {
        /// <summary>
        /// Maximum size of the payload of a message coming in from the DSP is 16K
        /// </summary>
        public const int MaxMessagePayload = 16384;

        /// <summary>
        /// The data from the DSP. Since we allocate this to its maximum possible size (the MTU)
        /// we can reuse this array.
        /// The alternative is to allocate a new array differently-sized on each message. At 100s/sec this
        /// makes GC a big overhead and ruins performance.
        /// </summary>
        private readonly byte[] _buffer;

        /// <summary>
        /// Read handler
        /// </summary>
        private readonly BinaryReader _bitStream;

        /// <summary>
        /// Builder for strings read from the message
        /// </summary>
        private readonly StringBuilder _stringBuilder;

        /// <summary>
		/// The RxMessageSource This message came from
		/// </summary>
        private IRxMessageSource _messageSource;

		/// <summary>
		/// The command number
		/// </summary>
        private int _commandNum;

		/// <summary>
		/// The size of the message body
		/// </summary>
        private int _messageSize;

        /// <summary>
        /// Shared by all instances for pool leak warnings and errors.
        /// </summary>
        private static readonly SeverityTraceSource _logger = new SeverityTraceSource("AudioEngine.QueueLoader");

        /// <summary>
        /// Pool of all the messages in existence. This is the only way to obtain an RxMessage
        /// </summary>
        private static readonly MemoryPool<QueueLoader> MessagePool = new MemoryPool<QueueLoader>(true);

        /// <summary>
        /// Current allocated RxMessages
        /// </summary>
        private static int _allocatedCount = 0;

        public QueueLoader()
        {
            // The buffer is allocated once at the largest payload size and reused; the reader
            // wraps this same array.
            _buffer = new byte[MaxMessagePayload];
            MessageSize = 0;
            _bitStream = new BinaryReader(new MemoryStream(_buffer));
            _bitStream.BaseStream.Position = 0;

            _stringBuilder = new StringBuilder(128);
        }

        /// <summary>
        /// Get a message from source. DSP will send the payload, and MsgSource is just for contextual information.
        /// </summary>
        public static QueueLoader Allocate(IRxMessageSource source)
        {
            // The count is updated atomically because messages may be allocated and returned on
            // different threads.
            Interlocked.Increment(ref _allocatedCount);
            var message = MessagePool.Get();
            // The source is set after taking from the pool; Reset clears it so a reused message
            // never keeps an old source.
            message._messageSource = source;
			return message;
        }

        /// <summary>
        /// Returns a message to the pool. Every allocated message must be returned here.
        /// </summary>
        public static void Return(QueueLoader message)
        {
            // The message goes back to the pool before the count drops, so a caller must not use
            // it after Return.
            MessagePool.Free(message);
            Interlocked.Decrement(ref _allocatedCount);

            // Over 16 outstanding messages is reported as a likely leak; a negative count means
            // more returns than allocations.
            if (_allocatedCount > 16)
                _logger.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", _allocatedCount);
            else
            {
                if (_allocatedCount < 0)
                    _logger.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// Implements IMemoryPoolable
        public void Reset()
        {
            MessageSize = 0;
            // Rewinding the stream lets the next user read from the start of the reused buffer.
            _bitStream.BaseStream.Position = 0;
            _messageSource = null;
        }

        /// Implements IMemoryPoolable
        public void Free()
        {
        }

        /// <summary>
        /// MsgSource that sent this message
        /// </summary>
        public IRxMessageSource MessageSource
        {
            get { return _messageSource; }
        }

        /// <summary>
        /// DSP message transmission buffer. Allocated to maximum MTU.
        /// </summary>
        public byte[] Buffer
        {
            get { return _buffer; }
        }

        /// <summary>
        /// Command number of the message. Available after the transport header is parsed
        /// </summary>
        public int CommandNum
        {
            get { return _commandNum; }
            internal set { _commandNum = value; }
        }

        /// <summary>
        /// Size of the message body. Available after the transport header is parsed
        /// </summary>
        internal int MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }

        /// <summary>
        /// Number of bytes of the message body not yet read
        /// </summary>
        public int RemainingBytes
        {
            // The stream position is a long; the subtraction is done in long and then narrowed to
            // int.
            get { return (int)((long)MessageSize - _bitStream.BaseStream.Position); }
        }

        public void Skip(int length)
        {
            // Moves the read position without bounds checking against MessageSize.
            _bitStream.BaseStream.Position += length;
        }

        public bool ReadBool()
        {
            return _bitStream.ReadBoolean();
        }

        public byte ReadByte()
        {
            return _bitStream.ReadByte();
        }

        public ushort ReadUInt16()
        {
            return _bitStream.ReadUInt16();
        }

        public int ReadInt()
        {
            return _bitStream.ReadInt32();
        }

        public uint ReadUInt32()
        {
            return _bitStream.ReadUInt32();
        }

        public ulong ReadUInt64()
        {
            return _bitStream.ReadUInt64();
        }

        /// <summary>
        /// Reads into the caller's array, which must hold at least length entries; a length of zero
        /// or less reads nothing.
        /// </summary>
        public void ReadMultipleUInt32(int length, uint[] data)
        {
            for (uint i = 0; i < length; ++i)
            {
                data[i] = _bitStream.ReadUInt32();
            }
        }

        public void ReadMultipleUInt16(int length, ushort[] data)
        {
            for (uint i = 0; i < length; ++i)
            {
                data[i] = _bitStream.ReadUInt16();
            }
        }

        public void ReadMultipleBytes(int length, byte[] data)
        {
            for (uint i = 0; i < length; ++i)
            {
                data[i] = _bitStream.ReadByte();
            }
        }

        public float ReadFloat()
        {
            return _bitStream.ReadSingle();
        }

        public double ReadDouble()
        {
            var d = _bitStream.ReadDouble();
            return d;
        }

        /// <summary>
        /// Reads bytes up to a zero terminator, taking each byte as one character; the terminator
        /// is consumed but not included.
        /// </summary>
        public string ReadString()
        {
            // The builder is shared, so strings from this message must be read one at a time.
            _stringBuilder.Clear();
            byte strByte;
            while ((strByte = _bitStream.ReadByte()) != 0)
            {
                _stringBuilder.Append((char)strByte);
            }

            return _stringBuilder.ToString();
        }
    }
}
