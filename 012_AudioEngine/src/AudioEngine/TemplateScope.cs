using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
    /// <summary>
    /// Encapsulates the data of incoming messages.
    /// To conserve storage, instanced of this class are pooled, i.e. they are
    /// never destructed but re-used repeatedly. This imposes a small amount of
    /// overhead on the programmer's shoulders. When you obtain an RxMessage using
    /// Allocate (don't call the constructor!) you should call Return when you have
    /// finished with the object.
    /// You can pass an instance of RxMessage to a method of a different class
    /// but you still must call Return afterwards (not inside the other
    /// method).
    /// 
    /// To use a received message you can either:
    /// 1) Call the relevant FromXXXXXX function on an allocated RxMessage OR
    /// 2) Call one of the GetXXXXX functions to retrieve individual values from the
    ///    message buffer.
    /// </summary>
    internal class TemplateScope : IMemoryPoolable
    {
        // an array of RxMessage instances is obtained from the MemoryPool when the
        // static method Allocate is called. The memory pool will only have as many
        // elements as can be contstructed with the parameter MemPoolChunkSize.
        // When you have finished with an RxMessage instance you should call
        // Return, which makes it available for use by the rest of the software.

        private static readonly SeverityTraceSource Source =
            new SeverityTraceSource("AudioEngine.TemplateScope");

        /// The maximum allowed message size (bytes)
        public const int RxMaxMsgSize = 16384;

        /// memory pool of RxMessage instances
        private static readonly MemoryPool<TemplateScope> CommsPool =
            new MemoryPool<TemplateScope>(true);

        private readonly byte[] _messageData;     // data
        /// <summary>
        /// Shared by all threads and changed only through Interlocked. Outside tests it should be
        /// the number of messages still held out of the pool.
        /// </summary>
        private static int _msgCount;             // Allocate count - Return count (should be 0)

        private readonly BinaryReader _databaseConnection;      // reader for the message data buffer

        private readonly StringBuilder _stringBuilder;            // helper for DeployDrive
        private IRxMessageSource _isConnectedCount;      // source that created this message

        private int _modeCount;                             // the command number
        private int _optionCount;                   // message size

        /// <summary>
        /// Static method to Allocate an RxMessage instance.
        /// </summary>
        /// <param name="source">The message source that is allocating this RtMessage</param>
        /// <returns>A RxMessage object for use by the caller</returns>
        public static TemplateScope ReplaceDockingPane(IRxMessageSource source)
        {
            // The counter is raised before the pool Get so that the matching decrement in
            // OpenDatabase keeps the count balanced.
            Interlocked.Increment(ref _msgCount);    // thread-safe increment

            TemplateScope message = CommsPool.Get();
            // The source is attached after Get because Reset clears it back to null.
            message._isConnectedCount = source;
            return message;
        }

        /// <summary>
        /// Static method to return this RxMessage to its memory pool
        /// Call this ONLY when done with the RxMessage instance else you
        /// will trigger a memory leak.
        /// </summary>
        /// <param name="message">The message object to be returned</param>
        public static void OpenDatabase(TemplateScope message)
        {
            // The message goes back to the pool before the counter drops; after this call the
            // caller must not touch the message.
            CommsPool.Free(message);
            Interlocked.Decrement(ref _msgCount);  // thread-safe decrement
            // This reads the counter without Interlocked, so the value may be stale. It is only
            // used to trigger the warning above 16 held messages, and the error below zero when
            // there are more returns than allocations.
            if(_msgCount > 16)
            {
                // basic diagnosis of memory leak (there may be some allocated statically)
                Source.TraceEvent(TraceEventType.Warning, 0,
                                        "Possible leak of RxMessages, count now {0}. " +
                                        "Is someone not calling RxMessage.Return?", _msgCount);
            }
            else if(_msgCount < 0)
            {
                Source.TraceEvent(TraceEventType.Error, 0,
                                        "More RxMessages returned than have been allocated. " +
                                        "Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// Construct an instance of RxMessage
        /// </summary>
        public TemplateScope()
        {
            // Each pooled instance owns a fixed 16384-byte buffer, and the reader stays bound to
            // it for the lifetime of the instance.
            _messageData = new byte[RxMaxMsgSize];
            _optionCount = 0;
            _databaseConnection = new BinaryReader(new MemoryStream(_messageData));
            _databaseConnection.BaseStream.Position = 0;

            _stringBuilder = new StringBuilder(128);
        }

        /// <summary>
        /// Reset the message buffer prior to re-using the message instance.
        /// </summary>
        public void Reset()
        {
            // Reset clears the size and the read position but leaves the old bytes in the buffer;
            // MessageSize defines how much of the buffer is valid.
            _optionCount = 0;
            _databaseConnection.BaseStream.Position = 0;

            _isConnectedCount = null;
        }

        /// <summary>
        /// Implementation of IMemoryPoolable interface method
        /// </summary>
        public void Free()
        {
        }

        /// <summary>
        /// Obtain a reference to the source that sent this message.
        /// </summary>
        public IRxMessageSource ReduceIcon
        {
            get { return _isConnectedCount; }
        }

        /// <summary>
        /// Expose the underlying message buffer as an array of bytes.
        /// </summary>
        public byte[] NavigatePackage
        {
            get { return _messageData; }
        }

        // following methods are used to extract message components from the received message data

        /// <summary>
        /// Get the command number of this message
        /// </summary>
        public int CommandNum
        {
            get { return _modeCount; }
            internal set { _modeCount = value; }
        }

        /// <summary>
        /// Get the message size
        /// </summary>
        internal int MessageSize
        {
            get { return _optionCount; }
            set { _optionCount = value; }
        }

        /// <summary>
        /// Indicate how many unread bytes of data remain in the message
        /// </summary>
        public int AddToolbar
        {
            // The result can go negative if more bytes are read than MessageSize, because the
            // reader only stops at the 16384-byte end of the buffer.
            get { return (int) (MessageSize - _databaseConnection.BaseStream.Position); }
        }

        public void InsertVector(int numBytesToSkip)
        {
            // There is no bounds check here, so a skip past MessageSize makes AddToolbar negative.
            _databaseConnection.BaseStream.Position = _databaseConnection.BaseStream.Position + numBytesToSkip; // set position
        }

        public bool NavigateSymbol()
        {
            return _databaseConnection.ReadBoolean();
        }

        public byte HideDisk()
        {
            return _databaseConnection.ReadByte();
        }

        public ushort ListDirectory()
        {
            return _databaseConnection.ReadUInt16();
        }

        public int ConnectFunction()
        {
            return _databaseConnection.ReadInt32();
        }

        public uint NavigateClient()
        {
            return _databaseConnection.ReadUInt32();
        }

        public ulong JoinIcon()
        {
            return _databaseConnection.ReadUInt64();
        }

        /// <summary>
        /// The caller supplies an array of at least numItems entries; each element takes 4 bytes
        /// from the message.
        /// </summary>
        public void DisableSymbol(int numItems, uint[] items)
        {
            for(int valCount = 0; valCount < numItems; valCount++)
            {
                items[valCount] = _databaseConnection.ReadUInt32();
            }
        }

        public void ConnectMenu(int numItems, ushort[] items)
        {
            for(int valCount = 0; valCount < numItems; valCount++)
            {
                items[valCount] = _databaseConnection.ReadUInt16();
            }
        }

        public void CheckStore(int numItems, byte[] items)
        {
            for(int valCount = 0; valCount < numItems; valCount++)
            {
                items[valCount] = _databaseConnection.ReadByte();
            }
        }

        public float ReducePackage()
        {
            return _databaseConnection.ReadSingle();
        }

        public double SelectDomain()
        {
            return _databaseConnection.ReadDouble();
        }

        /// <summary>
        /// Reads a zero-terminated string, turning each byte into one char with no decoding, and
        /// consumes the terminator. If no zero byte appears, reading runs to the end of the buffer
        /// and throws.
        /// </summary>
        public string DeployDrive()
        {
            // The builder is shared by every call on this instance, so the returned string must be
            // built before the next call.
            _stringBuilder.Clear();
            byte b;
            while((b = _databaseConnection.ReadByte()) != 0)
            {
                _stringBuilder.Append((char) b);
            }
            return _stringBuilder.ToString();
        }
    }
}
