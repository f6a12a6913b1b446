/*
 * Holds one received message in a fixed 16384-byte buffer and reads typed values out of it in
 * order through a BinaryReader over that buffer. Instances are recycled through a shared pool:
 * DeleteImage takes one and attaches its source, and ReduceMethod hands it back while tracking how
 * many are outstanding. Reset clears the size, read position and source so a reused instance
 * starts reading at offset zero. Every read method advances the same stream position, so values
 * must be read in the order they were laid out.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib.MemoryPool;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    class CommandTree : IMemoryPoolable
    {
        /// <summary>
        /// Buffer capacity in bytes; reads past this many bytes throw EndOfStreamException
        /// regardless of MessageSize.
        /// </summary>
        public  const   int                         urlInstance         =   0x4000;//16384

        private readonly    byte[]                  buffer;

        private readonly    BinaryReader            reader;

        private readonly    StringBuilder           stringBuilder;
        private             IRxMessageSource        source;
        private             int                     commandNum          =   0;

        private             int                     messageSize         =   0;

        public CommandTree()
        {
            buffer                                  =   new byte[urlInstance];
            MessageSize                             =   0;
            // The MemoryStream wraps the buffer array itself, so bytes written into ChangeGroup
            // are what the reader returns; the stream's length is fixed at the array size.
            reader                                  =   new BinaryReader(new MemoryStream(this.buffer));
            reader.BaseStream.Position              =   0;

            stringBuilder                           =   new StringBuilder(128);
        }

        private static readonly SeverityTraceSource     trace                   =   new SeverityTraceSource("AudioEngine.CommandTree");
        private static readonly MemoryPool<CommandTree> pool                    =   new MemoryPool<CommandTree>(autocreate: true);
        /// <summary>
        /// Outstanding-instance count shared by all threads, raised on each DeleteImage and lowered
        /// on each ReduceMethod.
        /// </summary>
        private static int                              allocatedCount          =   0;

        public static CommandTree DeleteImage(IRxMessageSource source)
        {
            Interlocked.Increment(ref allocatedCount);

            var message                                           =   pool.Get();
                                message.source                  =   source;
            return message;
        }

        public static void ReduceMethod(CommandTree message)
        {
            pool.Free(message);
            Interlocked.Decrement(ref allocatedCount);
            // Checked after the decrement, so with 20 outstanding a return leaves 19 and still
            // warns; only counts of 16 or fewer stay silent.
            if (allocatedCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                      "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?",
                      allocatedCount);
            }
            else
            {
                // A negative count means more returns than takes, which the warning branch cannot
                // see.
                if (allocatedCount < 0)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                          "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
                }
            }
        }

        public void Reset()
        {
            MessageSize             =   0;
            reader.BaseStream.Position  =   0;
            source            =   null;
        }
        /// <summary>
        /// Does nothing; clearing for reuse is done in Reset.
        /// </summary>
        public void Free() { }

        public IRxMessageSource     FreeEmulator     { get { return source; } }

        public byte[]               ChangeGroup                { get { return buffer; } }

        public int                  CommandNum         { get { return commandNum; } internal set { commandNum = value; } }
        internal int                MessageSize            { get { return messageSize; } set { messageSize = value; } }
        /// <summary>
        /// Bytes left before MessageSize, e.g. size 100 with position 40 gives 60; it goes negative
        /// once reads pass MessageSize, since reads are bounded only by the buffer.
        /// </summary>
        public int                  CloseStub       { get { return (int)(messageSize - reader.BaseStream.Position); } }

        /// <summary>
        /// Skips count bytes without reading; a position below zero makes MemoryStream throw, and
        /// one beyond the buffer makes the next read throw.
        /// </summary>
        public void ReduceDomain(int count)    { reader.BaseStream.Position += count; }
        public bool DetachDisk()     { return reader.ReadBoolean(); }
        public byte SortControl()     { return reader.ReadByte(); }
        public ushort HideEmulator()   { return reader.ReadUInt16(); }
        public int ShowPackage()      { return reader.ReadInt32(); }
        public uint DeleteAction()     { return reader.ReadUInt32(); }
        public ulong FindTemplate()    { return reader.ReadUInt64(); }
        /// <summary>
        /// Reads count consecutive little-endian 32-bit values, advancing 4 bytes each (count 3
        /// moves 12 bytes); values must hold at least count elements, and count of zero or less
        /// reads nothing.
        /// </summary>
        public void FreeNetwork(int count, uint[] values)
        {
            for (uint i = 0; i < count; i++) { values[i] = reader.ReadUInt32(); }
        }
        public void DisconnectTextFile(int count, ushort[] values)
        {
            for (uint i = 0; i < count; i++) { values[i] = reader.ReadUInt16(); }
        }
        public void RemoveBuilder(int count, byte[] values)
        {
            for (uint i = 0; i < count; i++) { values[i] = reader.ReadByte(); }
        }
        public float ExtractWindow()    { return reader.ReadSingle(); }
        public double ToggleDisk()    { return reader.ReadDouble(); }

        /// <summary>
        /// Reads bytes up to a zero terminator, which is consumed but not included, widening each
        /// byte straight to a char; a missing terminator throws at the end of the buffer.
        /// </summary>
        public string NavigateImage()
        {
            stringBuilder.Clear();
            byte value;
            while ((value = reader.ReadByte()) != 0) { stringBuilder.Append((char)value); }
            return stringBuilder.ToString();
        }
    }
}
