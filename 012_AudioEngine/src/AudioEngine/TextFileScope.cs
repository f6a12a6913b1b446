/*
 * Wraps one received device message in a fixed 16384-byte buffer read through a BinaryReader. The
 * first 8 bytes are a header holding two ints, exposed by ExtractFunction and SortContext. The
 * typed Read methods consume the body sequentially from byte 8 onward, so the caller must read
 * fields in the order the sender wrote them. Instances come from the static namesList through
 * ShowDockingPane and go back through ClearTextFile, which keeps a count of outstanding buffers
 * for trace warnings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Pooled buffer holding a received device message
    /// </summary>
    public class TextFileScope : Utils.DockingPaneFactoryPaneSite
    {
        /// <summary>
        /// This is the full buffer size in bytes. The body size reported by ShowStub is this minus
        /// the 8-byte header.
        /// </summary>
        private const int childHandler = 16384;
        private const int sessionPosition = 4;
        private const int idInstance = 8;

        private readonly byte[] containerInstance;
        private readonly BinaryReader nameHandle;
        private readonly int[] firstVersion;
        private readonly StringBuilder nameLength;

        public TextFileScope()
        {
            containerInstance = new byte[childHandler];
            nameHandle = new BinaryReader(new MemoryStream(containerInstance));
            // The reader starts past the two header ints, so the first body read takes byte 8.
            // Reset returns the reader to this position.
            nameHandle.BaseStream.Position = 8;
            firstVersion = new int[1];
            nameLength = new StringBuilder(128);
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource userDataAvailable = new PRIRORA.Severity.SeverityTraceSource("AudioEngine.TextFileScope", true);
        private static readonly Utils.StreamSettingsPaneSite<TextFileScope> namesList = new Utils.StreamSettingsPaneSite<TextFileScope>();
        private static int firstOptions = 0;

        public static TextFileScope ShowDockingPane()
        {
            // The counter is incremented before an instance is taken, and ClearTextFile decrements
            // it. The count rises only while callers hold buffers they have not returned.
            Interlocked.Increment(ref firstOptions);
            return namesList.DetachMenu();
        }
        
        public static void ClearTextFile(TextFileScope childHandler)
        {
            namesList.SearchServer(childHandler);
            Interlocked.Decrement(ref firstOptions);

            // More than 16 outstanding buffers produces a warning trace and skips the negative
            // check. A count below zero, meaning more returns than takes, produces an error trace.
            if (firstOptions > 16)
            {
                ((TraceSource)userDataAvailable).TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", firstOptions);
                return;
            }

            if (firstOptions < 0)
            {
                ((TraceSource)userDataAvailable).TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        public void Reset()
        {
            nameHandle.BaseStream.Position = 8;
        }

        public void Free()
        {
        }

        /// <summary>
        /// The body offset, 8, matches the reader's starting position.
        /// </summary>
        public int ResolveConfig
        {
            get { return 8; }
        }

        /// <summary>
        /// 16384 − 8 = 16376, the number of bytes that follow the header.
        /// </summary>
        public int ShowStub
        {
            get { return 16376; }
        }

        public byte[] DeployMenuItem
        {
            get { return containerInstance; }
        }

        public int ExtractFunction
        {
            get
            {
                // The first four header bytes are copied raw into an int and returned. SortContext
                // does the same with bytes 4 to 7. Neither moves the reader.
                Buffer.BlockCopy(containerInstance, 0, firstVersion, 0, 4);
                return firstVersion[0];
            }
        }

        public int SortContext
        {
            get
            {
                Buffer.BlockCopy(containerInstance, 4, firstVersion, 0, 4);
                return firstVersion[0];
            }
        }

        public bool ChangeGroup()
        {
            return nameHandle.ReadBoolean();
        }

        public byte EditConfig()
        {
            return nameHandle.ReadByte();
        }

        public ushort RebuildMethod()
        {
            return nameHandle.ReadUInt16();
        }

        public int ChangeDrive()
        {
            return nameHandle.ReadInt32();
        }

        public uint SplitControl()
        {
            return nameHandle.ReadUInt32();
        }

        public ulong GenerateSymbol()
        {
            return nameHandle.ReadUInt64();
        }

        public void ConnectView(int childHandler, uint[] sessionPosition)
        {
            for (int index = 0; index < childHandler; index++)
            {
                sessionPosition[index] = nameHandle.ReadUInt32();
            }
        }

        public void ReplacePage(int childHandler, ushort[] sessionPosition)
        {
            for (int index = 0; index < childHandler; index++)
            {
                sessionPosition[index] = nameHandle.ReadUInt16();
            }
        }

        public void BatchBuildRegistry(int childHandler, byte[] sessionPosition)
        {
            for (int index = 0; index < childHandler; index++)
            {
                sessionPosition[index] = nameHandle.ReadByte();
            }
        }

        public float DetachPlugin()
        {
            return nameHandle.ReadSingle();
        }

        public double ChangeDomain()
        {
            return nameHandle.ReadDouble();
        }

        /// <summary>
        /// Reads bytes up to a zero terminator, which is consumed and not returned. Each byte
        /// becomes one char, so text is read one byte per character. If no zero byte appears before
        /// the end of the buffer, ReadByte throws.
        /// </summary>
        public string DeployDisk()
        {
            nameLength.Clear();
            byte character;
            while ((character = nameHandle.ReadByte()) != 0)
            {
                nameLength.Append((char)character);
            }
            return nameLength.ToString();
        }
    }
}
