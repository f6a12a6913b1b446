/*
 * Reads one binary message out of a fixed 16 KiB buffer that is reused through a static pool.
 * DetachReference takes an instance from the pool and attaches its source, and CopyConfig hands it
 * back. The caller fills ListMemory, sets MessageSize and then reads values in order through the
 * BinaryReader, whose position moves with every read. A shared counter tracks how many instances
 * are out of the pool, so the code can warn about leaks or extra returns.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;
// ReSharper disable SuggestVarOrType_Elsewhere

namespace AudioEngine
{
    class ActivityInvoker : IMemoryPoolable
    {
        public const int firstPath = 16 * 1024;
        readonly byte[] buffer;
        readonly BinaryReader reader;
        readonly StringBuilder stringBuilder;
        IRxMessageSource source;
        private int commandNum;
        private int messageSize;

        public ActivityInvoker()
        {
            // All readers share this one buffer, so a message can never be longer than firstPath
            // bytes.
            buffer = new byte[firstPath];
            // A size of zero means SelectMemory reports nothing left until the caller sets the
            // real length.
            MessageSize = 0;
            reader = new BinaryReader(new MemoryStream(buffer));
            reader.BaseStream.Position = 0; //reposition the reader
            stringBuilder = new StringBuilder(128); //initial size of 128 just so we dont have to expand all the time
        }

        // ReSharper disable InconsistentNaming
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.ActivityInvoker");
        private static readonly MemoryPool<ActivityInvoker> pool = new MemoryPool<ActivityInvoker>(true);
        private static int allocatedCount = 0;

        /* ========================MEMORY POOL ===========================*/

        public static ActivityInvoker DetachReference(IRxMessageSource activeSession)
        {
            // The counter goes up before the instance is taken, so it counts every handout,
            // including freshly built instances.
            Interlocked.Increment(ref allocatedCount);

            var message = pool.Get();
            message.source = activeSession;
            return message;
        }

        public static void CopyConfig(ActivityInvoker activeSession)
        {
            pool.Free(activeSession);

            Interlocked.Decrement(ref allocatedCount);
            // The count is read again after the decrement, so it warns once more than 16 are out
            // when one comes back, and reports an error once it drops below zero.
            if (allocatedCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
            }
            else if (allocatedCount < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// This puts back the state of a new instance: empty message, position zero and no source.
        /// The buffer bytes are left as they were.
        /// </summary>
        public void Reset()
        { 
            //set the start position
            MessageSize = 0;
            reader.BaseStream.Position = 0;
            source = null;
        }

        public void Free() { }

        public IRxMessageSource CloneForm { get { return source; } }

        public byte[] ListMemory
        {
            get { return buffer; }
        }

        public int CommandNum { get { return commandNum; } internal set { commandNum = value; } }
        internal int MessageSize
        {
            get { return messageSize; }
            set { messageSize = value; }
        }

        public int SelectMemory
        {
            // This is the length minus the read position, so it turns negative once reads or skips
            // go past MessageSize.
            get { return (int)(MessageSize - reader.BaseStream.Position); }
        }

        public void AttachControl(int activeSession)
        {
            // This only moves the position forward. A skip past the end of the buffer makes the
            // next read throw EndOfStreamException.
            reader.BaseStream.Position += activeSession;
        }

        public bool HideResource() { return reader.ReadBoolean(); }

        public byte ReduceDatabase()
        {
            return reader.ReadByte();
        }

        public ushort PrintToolbox()
        {
            return reader.ReadUInt16();
        }

        public int DetachControl()
        {
            return reader.ReadInt32();
        }

        public uint CleanDisk()
        {
            return reader.ReadUInt32();
        }

        public ulong CleanServer()
        {
            return reader.ReadUInt64();
        }

        public void CheckWindow(int activeSession, uint[] parentLock)
        {
            // The loop counter is unsigned and is compared as a long, so a count of zero or less
            // reads nothing. The array must hold at least the count, or it throws
            // IndexOutOfRangeException.
            for (var i = 0u; i < activeSession; ++i)
            {
                parentLock[i] = reader.ReadUInt32();
            }
        }

        public void ProcessPlugin(int activeSession, ushort[] parentLock)
        {
            for (var i = 0u; i < activeSession; ++i)
            {
                parentLock[i] = reader.ReadUInt16();
            }
        }

        public void CloseView(int activeSession, byte[] parentLock)
        {
            for (var i = 0u; i < activeSession; ++i)
            {
                parentLock[i] = reader.ReadByte();
            }
        }

        public float BatchBuildQueue()
        {
            return reader.ReadSingle();
        }

        public double BatchBuildActivity()
        {
            return reader.ReadDouble();
        }

        public string RebuildStub()
        {
            stringBuilder.Clear(); //clears, and leaves capacity the same
            byte c;
            // Bytes are read up to a zero terminator, which is consumed and left out of the
            // result. Each byte becomes the char with the same code (0 to 255). The search is
            // bounded by the buffer end, not by MessageSize.
            while ((c = reader.ReadByte()) != 0)
            {
                stringBuilder.Append((char)c);
            }
            return stringBuilder.ToString();
        }
    }
}
