/*
 * Holds one incoming message in a fixed 16384-byte buffer that is reused through a static pool and
 * read front to back with a BinaryReader. ClearImage takes an instance from the pool, attaches its
 * source and bumps a shared outstanding count. SelectAssistant hands it back and lowers that
 * count. While it is out, MessageSize marks how many bytes of the buffer exposed by CleanDrive are
 * valid. Each typed read advances one shared position, so values must be read in the order they
 * were laid out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine {
    internal class TemplateSet : IMemoryPoolable {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.TemplateSet");

        private static readonly MemoryPool<TemplateSet> pool = new MemoryPool<TemplateSet>(true);

        public const int pathAvailable = 16384;
        private readonly byte[] buffer;

        private readonly BinaryReader reader;

        private readonly StringBuilder stringBuilder;
        private IRxMessageSource source;

        /// <summary>
        /// Shared by all instances and changed only through Interlocked, so gets and returns on
        /// different threads keep an exact tally.
        /// </summary>
        private static int outstandingCount = 0;
        private int commandNum;

        private int messageSize;

        public TemplateSet() {
            this.buffer = new byte[pathAvailable];
            this.MessageSize = 0;
            // The MemoryStream wraps this same array, so bytes placed in CleanDrive are visible to
            // the reader without copying, and no read can pass the end of the 16384-byte array.
            this.reader = new BinaryReader(new MemoryStream(this.buffer));
            this.reader.BaseStream.Position = 0;

            this.stringBuilder = new StringBuilder(128);
        }

        public static TemplateSet ClearImage(IRxMessageSource messageSource) {
            Interlocked.Increment(ref outstandingCount);
            TemplateSet message = pool.Get();
            message.source = messageSource;
            return message;
        }

        public static void SelectAssistant(TemplateSet message) {
            pool.Free(message);
            Interlocked.Decrement(ref outstandingCount);
            // For example, with 17 messages out, one return leaves 16 and logs nothing; a negative
            // count means more returns than gets.
            if (outstandingCount > 16) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", outstandingCount);
            } else if (outstandingCount < 0) {
                trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// Rewinds to byte 0 so a reused instance does not resume at the previous read position;
        /// CommandNum is left as it was.
        /// </summary>
        public void Reset() {
            this.MessageSize = 0;
            this.reader.BaseStream.Position = 0;
            this.source = null;
        }

        public void Free() {
        }

        public IRxMessageSource OpenAction => this.source;

        public byte[] CleanDrive => this.buffer;

        public int CommandNum {
            get { return this.commandNum; }
            internal set { this.commandNum = value; }
        }

        internal int MessageSize {
            get { return this.messageSize; }
            set { this.messageSize = value; }
        }

        /// <summary>
        /// For example, MessageSize 10 followed by HideTemplate leaves position 4, so 6 bytes
        /// remain; reads are bounded by the buffer rather than MessageSize, so this can go
        /// negative.
        /// </summary>
        public int TestEmulator => (int)(this.MessageSize - this.reader.BaseStream.Position);

        public void DeletePane(int count) {
            this.reader.BaseStream.Position = this.reader.BaseStream.Position + count;
        }

        public bool InsertGroup() {
            return this.reader.ReadBoolean();
        }

        public byte SearchPath() {
            return this.reader.ReadByte();
        }

        /// <summary>
        /// BinaryReader decodes multi-byte values as little-endian.
        /// </summary>
        public UInt16 DetachCondition() {
            return this.reader.ReadUInt16();
        }

        public int HideTemplate() {
            return this.reader.ReadInt32();
        }

        public uint TestToolbox() {
            return this.reader.ReadUInt32();
        }

        public UInt64 OpenDatabase() {
            return this.reader.ReadUInt64();
        }

        /// <summary>
        /// Fills values[0] through values[count - 1], so the array must hold at least count
        /// elements; PublishEditor and ExtractDomain follow the same rule.
        /// </summary>
        public void UncheckView(int count, uint[] values) {
            for (uint i = 0; i < count; i++) {
                values[i] = this.reader.ReadUInt32();
            }
        }

        public void PublishEditor(int count, UInt16[] values) {
            for (uint i = 0; i < count; i++) {
                values[i] = this.reader.ReadUInt16();
            }
        }

        public void ExtractDomain(int count, byte[] values) {
            for (uint i = 0; i < count; i++) {
                values[i] = this.reader.ReadByte();
            }
        }

        public float OrderPath() {
            return this.reader.ReadSingle();
        }

        public double ReduceProject() {
            return this.reader.ReadDouble();
        }

        /// <summary>
        /// Reads bytes up to a zero terminator and maps each byte directly to one char. The
        /// terminator is consumed but not appended, and the builder is reused to avoid allocating a
        /// new one on each call.
        /// </summary>
        public string SaveMenu() {
            this.stringBuilder.Clear();
            byte v;
            while ((v = this.reader.ReadByte()) != 0) {
                this.stringBuilder.Append((char)v);
            }

            return this.stringBuilder.ToString();
        }
    }
}
