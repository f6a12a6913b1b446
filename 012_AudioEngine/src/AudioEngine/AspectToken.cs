#define ENABLE_LEAKAGE_CHECK
using System;
using System.Threading;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib.MemoryPool;
using System.IO;
using System.Text;

namespace AudioEngine
{
    /// <summary>
    /// Class for encapsulting and parsing messages passed between DSP boxes
    /// </summary>
    internal class AspectToken : IMemoryPoolable
    {
        public const int timerLength = 16384;
        private static readonly PRIRORA.Severity.SeverityTraceSource lastTimer = new PRIRORA.Severity.SeverityTraceSource("AudioEngine.AspectToken");

        private static readonly MemoryPool<AspectToken> versionCount = new MemoryPool<AspectToken>(true);

#if ENABLE_LEAKAGE_CHECK
        private static int idLength = 0;
#endif

        /// <summary>
        /// Retrieve a message from the message pool and assign its source.
        /// </summary>
        /// <param name="captionID">the message source</param>
        public static AspectToken FreePane(IRxMessageSource captionID)
        {
#if ENABLE_LEAKAGE_CHECK
            Interlocked.Increment(ref idLength);
#endif
            AspectToken a = versionCount.Get();
            a.lastManager = captionID;
            return a;
        }

        /// <summary>
        /// Returns this message back to the message pool
        /// </summary>
        public static void AttachMenu(AspectToken captionID)
        {
            versionCount.Free(captionID);
#if ENABLE_LEAKAGE_CHECK
            Interlocked.Decrement(ref idLength);
            if (idLength > 16)
            {
                lastTimer.TraceEvent(TraceEventType.Warning, 0,
                    "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", idLength);
            }
            else if (idLength < 0)
            {
                lastTimer.TraceEvent(TraceEventType.Error, 0,
                    "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
#endif
        }

        #region Fields

        private readonly byte[] parentUri;
        private readonly BinaryReader rootVersion;
        private readonly StringBuilder valuesList;

        private IRxMessageSource lastManager;
        private int childColor;
        private int rootQuery;
        #endregion Fields

        public AspectToken()
        {
            parentUri = new byte[timerLength];
            MessageSize = 0;
            rootVersion = new BinaryReader(new MemoryStream(parentUri));
            rootVersion.BaseStream.Position = 0;
            valuesList = new StringBuilder(128);
        }

        #region Methods

        #region Pooling
        public void Reset()
        {
            MessageSize = 0;
            rootVersion.BaseStream.Position = 0;
            lastManager = null;
        }

        public void Free()
        {
        }
        #endregion

        #endregion Methods

        #region Properties


        #region Reader Properties


        /// <summary>
        /// Gets the source that this message arrived from.
        /// </summary>
        /// <value>The message source</value>
        public IRxMessageSource OrderConfig
        {
            get
            {
                return lastManager;
            }
        }

        /// <summary>
        /// Gets the buffer holding the data of this message.
        /// </summary>
        /// <value>The list data</value>
        public byte[] ListNode
        {
            get
            {
                return parentUri;
            }
        }
        public int CommandNum
        {
            get
            {
                return childColor;
            }
            internal set
            {
                childColor = value;
            }
        }
        #endregion Reader Properties

        #region Reader Internal Properties

        internal int MessageSize
        {
            get
            {
                return rootQuery;
            }
            set
            {
                rootQuery = value;
            }
        }

        #endregion Reader Internal Properties

        #region Public Getters

        /// <summary>
        /// Gets the length of data remaining in the data stream
        /// </summary>
        /// <value>The process editor</value>
        public int ProcessEditor
        {
            get
            {
                return (int)(MessageSize - rootVersion.BaseStream.Position);
            }
        }
        #endregion Public Getters

        #endregion Properties

        /// <summary>
        /// Skips reading the data at the current position forward
        /// </summary>
        /// <param name="captionID">the number of bytes to skip</param>
        public void ExitComponent(int captionID)
        {
            rootVersion.BaseStream.Position += captionID;
        }
        #region Reader
        /// <summary>
        /// Returns a bool from the data stream in this message at the current position
        /// </summary>
        /// <returns>the bool read</returns>
        public Boolean SelectProject()
        {
            return (rootVersion.ReadBoolean());
        }

        /// <summary>
        /// Returns a byte from the data stream in this message at the current position.
        /// </summary>
        public byte ReduceView()
        {
            return rootVersion.ReadByte();
        }

        /// <summary>
        /// Returns a 16-bit value from the data stream in this message at the current
        /// position.
        /// </summary>
        public UInt16 EnableFunction()
        {
            return rootVersion.ReadUInt16();
        }

        /// <summary>
        /// Returns a 32-bit value from the data stream in this message at the current
        /// position.
        /// </summary>
        public int UpdateView()
        {
            return rootVersion.ReadInt32();
        }

        /// <summary>
        /// Returns a 32-bit value from the data stream in this message at the current
        /// position.
        /// </summary>
        public UInt32 ToggleImage()
        {
            return rootVersion.ReadUInt32();
        }

        /// <summary>
        /// Returns a 64-bit value from the data stream in this message at the current
        /// position.
        /// </summary>
        public UInt64 RegisterCondition()
        {
            return rootVersion.ReadUInt64();
        }

        public void CleanDeployment(int captionID, UInt32[] firstAddress)
        {
            for (uint i = 0; i < captionID; i++)
            {
                firstAddress[i] = rootVersion.ReadUInt32();
            }
        }

        public void EditSelection(int captionID, UInt16[] firstAddress)
        {
            for (uint i = 0; i < captionID; i++)
            {
                firstAddress[i] = rootVersion.ReadUInt16();
            }
        }

        public void SplitIcon(int captionID, byte[] firstAddress)
        {
            for (uint i = 0; i < captionID; i++)
            {
                firstAddress[i] = rootVersion.ReadByte();
            }
        }

        /// <summary>
        /// Returns a single precision float value from the data stream
        /// in this message at the current position
        /// </summary>
        public float ExtractMemory()
        {
            return rootVersion.ReadSingle();
        }

        /// <summary>
        /// Returns a double precision float from the data stream in this message
        /// at the current position
        /// </summary>
        public double ResolveEditor()
        {
            return rootVersion.ReadDouble();
        }

        public string AllocateServer()
        {
            valuesList.Clear();
            byte c;
            while ((c = rootVersion.ReadByte()) != 0)
            {
                valuesList.Append((char)c);
            }
            return valuesList.ToString();
        }

        #endregion
    }
}
