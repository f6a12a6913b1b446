using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <seealso cref="Utils.ProcessConverterStubLoader" />
    /// <summary>
    /// Defines the <see cref="OptionsCollection" />
    /// </summary>
    internal class OptionsCollection : ProcessConverterStubLoader
    {
        /// <summary>
        /// Defines the maximum message size
        /// </summary>
        public const Int32 urlList = (1024 * 16);

        /// <summary>
        /// Defines the messageBuffer
        /// </summary>
        private readonly Byte[] messageBuffer;

        /// <summary>
        /// Defines the bufferReader
        /// </summary>
        private readonly BinaryReader bufferReader;

        /// <summary>
        /// Defines the stringBufferReader
        /// </summary>
        private readonly StringBuilder stringBufferReader;

        /// <summary>
        /// Defines the syncInformation
        /// </summary>
        private TreeNodeInvoker syncInformation;

        /// <summary>
        /// Defines the commandNum
        /// </summary>
        private Int32 commandNum;

        /// <summary>
        /// Defines the messageSize
        /// </summary>
        private Int32 messageSize;

        /// <summary>
        /// Defines the systemMessageLog
        /// </summary>
        private static readonly SeverityTraceSource systemMessageLog = new SeverityTraceSource("AudioEngine.OptionsCollection", true);

        /// <summary>
        /// Defines the messagePool
        /// </summary>
        private static readonly BookmarkEventArgsStubLoader<OptionsCollection> messagePool = new BookmarkEventArgsStubLoader<OptionsCollection>();

        /// <summary>
        /// Defines the messagesInUse
        /// </summary>
        private static Int32 messagesInUse = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsCollection"/> class.
        /// </summary>
        public OptionsCollection()
        {
            // Every pooled message owns a fixed 16 KiB buffer; a message larger than that will not
            // fit.
            this.messageBuffer = new Byte[urlList];
            this.MessageSize = 0;
            // The reader wraps the buffer itself, so data copied into AllocateCommand can be read
            // without a copy.
            this.bufferReader = new BinaryReader(new MemoryStream(this.messageBuffer));
            this.bufferReader.BaseStream.Position = 0;
            this.stringBufferReader = new StringBuilder(128);
        }

        /// <summary>
        /// The ListMemory
        /// </summary>
        /// <param name="syncInformation">The syncInformation<see cref="TreeNodeInvoker"/></param>
        /// <returns>The <see cref="OptionsCollection"/></returns>
        public static OptionsCollection ListMemory(TreeNodeInvoker syncInformation)
        {
            // Counts each rent so SplitStub can spot leaks and double returns.
            Interlocked.Increment(ref messagesInUse);
            var message = messagePool.DetachBookmark();
            message.syncInformation = syncInformation;
            return message;
        }

        /// <summary>
        /// The SplitStub
        /// </summary>
        /// <param name="message">The message<see cref="OptionsCollection"/></param>
        public static void SplitStub(OptionsCollection message)
        {
            // The message goes back to the pool before the count drops; callers must not use it
            // after returning it.
            messagePool.JoinAspect(message);
            Interlocked.Decrement(ref messagesInUse);

            // More than 16 rented at once is only logged as a possible leak; a negative count
            // means some message was returned twice or never rented.
            if (messagesInUse > 16) 
            {
                ((TraceSource)systemMessageLog).TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", messagesInUse);
            } else if (messagesInUse < 0) 
        {
                ((TraceSource)systemMessageLog).TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset() {
            this.MessageSize        = 0;
            this.bufferReader.BaseStream.Position = 0;
            // syncInformation is cleared, but the buffer, CommandNum and the text buffer are left
            // as they were.
            this.syncInformation          = null;
        }

        /// <summary>
        /// The Free
        /// </summary>
        public void Free() {
        }

        /// <summary>
        /// Gets the syncInformation
        /// </summary>
        /// <value>.</value>
        public TreeNodeInvoker DeleteToolbox {
            get { return syncInformation; }
        }

        /// <summary>
        /// Gets the messageBuffer
        /// </summary>
        /// <value>.</value>
        public Byte[] AllocateCommand {
            get { return messageBuffer; }
        }

        /// <summary>
        /// Gets or sets the commandNum
        /// </summary>
        /// <value>.</value>
        public Int32 CommandNum
        {
            get { return commandNum; }
            internal set { this.commandNum = value; }
        }

        /// <summary>
        /// Gets or sets the messageSize
        /// </summary>
        /// <value>.</value>
        internal Int32 MessageSize
        {
            get { return messageSize; }
            set { this.messageSize = value; }
        }

        /// <summary>
        /// Gets the remaining
        /// </summary>
        /// <value>.</value>
        public Int32 PublishDockingPane
        {
            // Bytes still unread, from MessageSize minus the read position; it goes negative if
            // AllocateNode reads past MessageSize.
            get { return (Int32)(MessageSize - bufferReader.BaseStream.Position); }
        }

        /// <summary>
        /// The AllocateNode
        /// </summary>
        /// <param name="count">The count<see cref="Int32"/></param>
        public void AllocateNode(Int32 count)
        {
            // Skips bytes without checking against MessageSize or the buffer length.
            bufferReader.BaseStream.Position += count;
        }

        /// <summary>
        /// The FormatQueue
        /// </summary>
        /// <returns>The <see cref="Boolean"/></returns>
        public Boolean FormatQueue()
        {
            // Reads use BinaryReader, so values are little-endian and a read past the 16 KiB
            // buffer end throws EndOfStreamException.
            return bufferReader.ReadBoolean();
        }

        /// <summary>
        /// The DetachBuilder
        /// </summary>
        /// <returns>The <see cref="Byte"/></returns>
        public Byte DetachBuilder()
        {
            return bufferReader.ReadByte();
        }

        /// <summary>
        /// The SearchConfig
        /// </summary>
        /// <returns>The <see cref="UInt16"/></returns>
        public UInt16 SearchConfig()
        {
            return bufferReader.ReadUInt16();
        }

        /// <summary>
        /// The RemoveResource
        /// </summary>
        /// <returns>The <see cref="Int32"/></returns>
        public Int32 RemoveResource()
        {
            return bufferReader.ReadInt32();
        }

        /// <summary>
        /// The TestMethod
        /// </summary>
        /// <returns>The <see cref="UInt32"/></returns>
        public UInt32 TestMethod()
        {
            return bufferReader.ReadUInt32();
        }

        /// <summary>
        /// The QuotePackage
        /// </summary>
        /// <returns>The <see cref="UInt64"/></returns>
        public UInt64 QuotePackage()
        {
            return bufferReader.ReadUInt64();
        }

        /// <summary>
        /// The FormatDomain
        /// </summary>
        /// <param name="count">The count<see cref="Int32"/></param>
        /// <param name="values">The values<see cref="UInt32[]"/></param>
        public void FormatDomain(Int32 count, UInt32[] values)
        {
            for (UInt32 index = 0; index < count;
                 ++index)
            {
                // The caller's array must hold at least count entries; otherwise
                // IndexOutOfRangeException is thrown part way through, after some bytes are
                // already read.
                values[index] = bufferReader.ReadUInt32();
            }
        }

        /// <summary>
        /// The ReduceFile
        /// </summary>
        /// <param name="count">The count<see cref="Int32"/></param>
        /// <param name="values">The values<see cref="UInt16[]"/></param>
        public void ReduceFile(Int32 count, UInt16[] values)
        {
            for (UInt32 index = 0; index < count;
                 ++index)
            {
                values[index] = bufferReader.ReadUInt16();
            }
        }

        /// <summary>
        /// The FreeAddin
        /// </summary>
        /// <param name="count">The count<see cref="Int32"/></param>
        /// <param name="values">The values<see cref="Byte[]"/></param>
        public void FreeAddin(Int32 count, Byte[] values)
        {
            for (UInt32 index = 0; index < count;
                 ++index)
            {
                values[index] = bufferReader.ReadByte();
            }
        }

        /// <summary>
        /// The CloseNetwork
        /// </summary>
        /// <returns>The <see cref="Single"/></returns>
        public Single CloseNetwork()
        {
            return bufferReader.ReadSingle();
        }

        /// <summary>
        /// The ExitIcon
        /// </summary>
        /// <returns>The <see cref="Double"/></returns>
        public Double ExitIcon()
        {
            return bufferReader.ReadDouble();
        }

        /// <summary>
        /// The CloneDevice
        /// </summary>
        /// <returns>The <see cref="String"/></returns>
        public String CloneDevice()
        {
            stringBufferReader.Clear();

            Byte character;
            // Reads up to a zero byte, which is consumed and not kept; a missing terminator ends
            // in EndOfStreamException at the buffer end.
            while ((character = bufferReader.ReadByte()) != 0)
            {
                // Each byte maps straight to one char, so bytes 0x80 and up become Latin-1
                // characters and are not decoded as UTF-8.
                stringBufferReader.Append((Char)character);
            }

            return stringBufferReader.ToString();
        }
    }
}
