using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// A messages object to hold an incoming
    /// message.  Backed by a byte[] and <see cref="BinaryReader"/> to read the
    /// incoming data.
    /// </summary>
    internal class TemplateEditor : MemoryPool.IMemoryPoolable
    {
        /// <summary>
        /// Maximum size of an incoming message.  Any more than this and the incoming data will be corrupted.
        /// </summary>
        public const int rvMaxRxMessageSize = 16384;

        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("AudioEngine.TemplateEditor");

        /// <summary>
        /// Holds data for the incoming message.
        /// </summary>
        private readonly byte[] _messageBytes;

        /// <summary>
        /// A reader used to read an incoming message from.  Reading from here
        /// is typesafe and endian-aware.
        /// </summary>
        private readonly BinaryReader _reader;

        /// <summary>
        /// Internal buffer to hold incoming message strings.   Grown on demand.
        /// </summary>
        private readonly StringBuilder _builder;

        /// <summary>
        /// The <see cref="IRxMessageSource"/> who sent this message.
        /// </summary>
        private IRxMessageSource _source;

        /// <summary>
        /// The message number in this message.
        /// </summary>
        private int _commandNum;

        /// <summary>
        /// The size of the message, in bytes.
        /// </summary>
        private int _messageSize;

        /// <summary>
        /// An object to manage the allocation and freeing of <see cref="TemplateEditor"/> objects.
        /// </summary>
        private static readonly MemoryPool.MemoryPool<TemplateEditor> Pool = new MemoryPool.MemoryPool<TemplateEditor>(true);

        /// <summary>
        /// The number of allocated messages.
        /// </summary>
        private static int _count = 0;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TemplateEditor()
        {
            // A fixed 16384-byte buffer is allocated once per pooled object; messages larger than
            // this cannot be held.
            _messageBytes = new byte[rvMaxRxMessageSize];
            _messageSize = 0;
            // The reader wraps the same array, so bytes copied into AllocateTreeNode are read back
            // directly. BinaryReader reads little-endian.
            _reader = new BinaryReader(new MemoryStream(_messageBytes));
            _reader.BaseStream.Position = 0;
            _builder = new StringBuilder(128);
        }

        /// <summary>
        /// This method obtains an RxMessage object from the pool of available objects.  You should only ever allocate RxMessages using this method.
        /// </summary>
        /// <param name="source">The <see cref="IRxMessageSource"/> that delvered this message.</param>
        /// <returns>An allocated <see cref="TemplateEditor"/> object for you to use.  You <i>must</i> call <see cref="UncheckResource"/> to return the object to the pool when you're done with it.</returns>
        public static TemplateEditor DetachMethod(IRxMessageSource source)
        {
            // The counter rises before the pool call, so an exception in Pool.Get leaves the count
            // one higher.
            Interlocked.Increment(ref _count);
            var message = Pool.Get();
            // Source is set on every allocation, and Reset clears it on return, so a recycled
            // message never reports a stale sender.
            message._source = source;
            return message;
        }

        /// <summary>
        /// Returns a message previously allocated with a call to <see cref="DetachMethod"/>.
        /// </summary>
        /// <param name="rxMessage">The <see cref="TemplateEditor"/> object to return.</param>
        public static void UncheckResource(TemplateEditor rxMessage)
        {
            // Returning the same message twice would put it in the pool twice and drive the count
            // below zero, which is then logged as an error.
            Pool.Free(rxMessage);

            Interlocked.Decrement(ref _count);
            // This reads the count after decrementing without an interlock, so concurrent calls
            // may log a slightly stale value. Above 16 outstanding messages a leak warning is
            // logged.
            if (_count > 16)
                SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", _count);
            else if (_count < 0)
                SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
        }

        /// <summary>
        /// Used by the memory pool allocator to reset the <see cref="TemplateEditor"/> object to its initial state.
        /// </summary>
        public void Reset()
        {
            // Resets the size and position only; old bytes stay in the buffer, so reads must stay
            // within MessageSize.
            _messageSize = 0;
            _reader.BaseStream.Position = 0;
            _source = null;
        }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Free()
        {
        }

        /// <summary>
        /// Returns the <see cref="IRxMessageSource"/> object that sent that message.
        /// </summary>
        public IRxMessageSource CloneAssembly
        {
            get { return _source; }
        }

        /// <summary>
        /// Byte array containing the incoming data.
        /// </summary>
        public byte[] AllocateTreeNode
        {
            get { return _messageBytes; }
        }

        /// <summary>
        /// Message number in the message.
        /// </summary>
        public int CommandNum
        {
            get { return _commandNum; }
            internal set { _commandNum = value; }
        }

        /// <summary>
        /// The size of the message in bytes.
        /// </summary>
        internal int MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }

        /// <summary>
        /// The number of bytes available to be read before the end of the message.
        /// </summary>
        public int PrintDialog
        {
            // Can be negative if the reader has moved past MessageSize, for example after
            // FreeAssistant.
            get { return (int)(_messageSize - _reader.BaseStream.Position); }
        }

        /// <summary>
        /// Skips forward in the message.
        /// </summary>
        /// <param name="count">The number of bytes to skip.  Can be -ve to skip backwards.</param>
        /// <remarks>
        /// This is used to ignore data in the message that isn't for you.
        /// </remarks>
        public void FreeAssistant(int count)
        {
            // There is no bounds check here; a later read past the stream end throws
            // EndOfStreamException, and a negative position throws at once.
            _reader.BaseStream.Position += count;
        }

        #region Generic Binary Reader Read methods

        /// <summary>
        /// Reads a <c>bool</c> from the message.  It is not recommended to use this function to decode bools just yet, its
        /// implementation may change in the near future.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <seealso cref="BinaryReader.ReadBoolean"/>
        /// <remarks>
        /// <para>
        /// See the remarks in the class header description <see cref="TxMessage"/> for notes 
        /// on serialising <c>true</c> and <c>false</c> values.
        /// </para>
        /// </remarks>
        public bool ViewPackage()
        {
            return _reader.ReadBoolean();
        }

        /// <summary>
        /// Reads an unsigned byte from the message.
        /// </summary>
        /// <returns>An unsigned byte.</returns>
        /// <seealso cref="BinaryReader.ReadByte"/>
        public Byte QuoteComponent()
        {
            return _reader.ReadByte();
        }

        /// <summary>
        /// Reads an unsigned 16-bit integer from the message.
        /// </summary>
        /// <returns>An unsigned 16-bit integer.</returns>
        /// <seealso cref="BinaryReader.ReadUInt16"/>
        public UInt16 PublishDialog()
        {
            return _reader.ReadUInt16();
        }

        /// <summary>
        /// Reads a signed 32-bit integer from the message.
        /// </summary>
        /// <returns>A signed 32-bit integer.</returns>
        /// <seealso cref="BinaryReader.ReadInt32"/>
        public Int32 OpenIcon()
        {
            return _reader.ReadInt32();
        }

        /// <summary>
        /// Reads an unsigned 32-bit integer from the message.
        /// </summary>
        /// <returns>An unsigned 32-bit integer.</returns>
        /// <seealso cref="BinaryReader.ReadUInt32"/>
        public UInt32 ListDisk()
        {
            return _reader.ReadUInt32();
        }

        /// <summary>
        /// Reads an unsigned 64-bit integer from the message.
        /// </summary>
        /// <returns>An unsigned 64-bit integer.</returns>
        /// <seealso cref="BinaryReader.ReadUInt64"/>
        public UInt64 FormatEditor()
        {
            return _reader.ReadUInt64();
        }

        /// <summary>
        /// Reads multiple UInt32 values from the message.
        /// </summary>
        /// <param name="count">The number of <c>UInt32</c> values to read.</param>
        /// <param name="data">Array to hold the data.  Length of <paramref name="data"/> must be greater than or equal to <paramref name="count"/>.</param>
        public void PrintSolution(int count, UInt32[] data)
        {
            // Count is not checked against data.Length or the remaining bytes; a negative count
            // reads nothing.
            for (uint ix = 0; ix < count; ix++)
                data[ix] = _reader.ReadUInt32();
        }

        /// <summary>
        /// Reads multiple UInt16 values from the message.
        /// </summary>
        /// <param name="count">The number of <c>UInt16</c> values to read.</param>
        /// <param name="data">Array to hold the data.  Length of <paramref name="data"/> must be greater than or equal to <paramref name="count"/>.</param>
        public void LoadDomain(int count, UInt16[] data)
        {
            for (uint ix = 0; ix < count; ix++)
                data[ix] = _reader.ReadUInt16();
        }

        /// <summary>
        /// Reads multiple UInt8 values from the message.
        /// </summary>
        /// <param name="count">The number of <c>UInt8</c> values to read.</param>
        /// <param name="data">Array to hold the data.  Length of <paramref name="data"/> must be greater than or equal to <paramref name="count"/>.</param>
        public void CloseReference(int count, Byte[] data)
        {
            for (uint ix = 0; ix < count; ix++)
                data[ix] = _reader.ReadByte();
        }

        /// <summary>
        /// Reads a float from the message.
        /// </summary>
        /// <returns>A single-precision floating point value.</returns>
        /// <seealso cref="BinaryReader.ReadSingle"/>
        public float CloseAssembly()
        {
            return _reader.ReadSingle();
        }

        /// <summary>
        /// Reads a double from the message.
        /// </summary>
        /// <returns>A double-precision floating point value.</returns>
        /// <seealso cref="BinaryReader.ReadDouble"/>
        public double ChangeSolution()
        {
            return _reader.ReadDouble();
        }

        /// <summary>
        /// Reads a null-terminated string of single-byte characters from the message.
        /// </summary>
        /// <returns>The string sent.</returns>
        public string ClearBitmap()
        {
            _builder.Clear();
            Byte ch;
            // Each byte becomes one char, Latin-1 style, so multi-byte UTF-8 text is not decoded.
            // A string with no terminator throws at the end of the buffer.
            while ((ch = _reader.ReadByte()) != 0)
                _builder.Append((char)ch);
            return _builder.ToString();
        }

        #endregion

    }
}
