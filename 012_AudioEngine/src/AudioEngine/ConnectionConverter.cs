/*
 * Pooled holder for one received message: a 16384-byte buffer read in sequence through a
 * BinaryReader over a MemoryStream. UncheckBitmap takes an instance from a shared static pool,
 * attaches its source and counts it; HideTreeNode puts it back and checks the count. Callers fill
 * ShowBitmap, set MessageSize and CommandNum, then call the typed read methods in the order the
 * message lays out its fields. Reset rewinds the position and clears the size and source for
 * reuse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
   internal class ConnectionConverter : IMemoryPoolable
   {
      #region Static Fields

      private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.ConnectionConverter");

      /// <summary>
      /// Takes an instance from the shared pool and attaches the source. The counter is raised
      /// atomically, so concurrent callers each count once, and every instance taken here is
      /// expected to come back through HideTreeNode.
      /// </summary>
      public static ConnectionConverter UncheckBitmap(IRxMessageSource parent)
      {
         Interlocked.Increment(ref s_countAllocatedMessages);

         var msg = s_msgPool.Get();
         msg.parentData = parent;

         return msg;
      }

      public static void HideTreeNode(ConnectionConverter msg)
      {
         s_msgPool.Free(msg);
         Interlocked.Decrement(ref s_countAllocatedMessages);
         // The checks run only after the instance is back in the pool. More than 16 outstanding
         // gives a warning and below zero gives an error, and neither one stops the return.
         if (s_countAllocatedMessages > 16)
         {
            trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", s_countAllocatedMessages);
         }
         else if (s_countAllocatedMessages < 0)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
         }
      }

      private static readonly MemoryPool<ConnectionConverter> s_msgPool = new MemoryPool<ConnectionConverter>(true);
      private static int s_countAllocatedMessages;

      #endregion Static Fields

      #region Constructors/Destructor

      /// <summary>
      /// Each instance owns its buffer, reader and string builder for life, so reusing it from the
      /// pool allocates nothing per message.
      /// </summary>
      public ConnectionConverter()
      {
         // Allocate the backing memory
         m_buffer = new byte[colorEnabled];
         MessageSize = 0;

         // NB  - MemoryStream!
         m_reader = new BinaryReader(new MemoryStream(m_buffer));
         m_reader.BaseStream.Position = 0;

         sb = new StringBuilder(128);
      }

      #endregion Constructors/Destructor

      #region Properties

      public IRxMessageSource CloseBookmark
      {
         get { return parentData; }
      }

      public byte[] ShowBitmap
      {
         get { return m_buffer; }
      }

      public int CommandNum
      {
         get { return commandNum; }
         internal set { commandNum = value; }
      }

      internal int MessageSize
      {
         get { return messageSize; }
         set { messageSize = value; }
      }

      /// <summary>
      /// Bytes left in the message. With MessageSize 100, reading an int and a ushort leaves
      /// Position at 6, so this gives 94. It goes negative if reads ran past MessageSize.
      /// </summary>
      public int RemoveResource
      {
         get { return (int) (MessageSize - m_reader.BaseStream.Position); }
      }

      #endregion Properties

      #region Public Methods

      public void Free()
      {
         ;
      }

      /// <summary>
      /// Clears this RxMessage so it can be reused from the pre-allocated pool
      /// </summary>
      public void Reset()
      {
         MessageSize = 0;
         // Rewinding matters as much as zeroing the size, because every read method continues from
         // the stream's current position.
         m_reader.BaseStream.Position = 0;
         parentData = null;
      }

      /// <summary>
      /// Skips bytes by moving the stream position forward without reading them.
      /// </summary>
      public void RebuildBookmark(int bytes)
      {
         m_reader.BaseStream.Position += bytes;
      }

      public bool SearchPath()
      {
         return m_reader.ReadBoolean();
      }

      /// <remarks>Unsigned</remarks>
      public byte RemoveXmlFile()
      {
         return m_reader.ReadByte();
      }

      /// <remarks>Unsigned</remarks>
      public ushort ReduceProcess()
      {
         return m_reader.ReadUInt16();
      }

      public int BatchBuildGroup()
      {
         return m_reader.ReadInt32();
      }

      /// <remarks>Unsigned</remarks>
      public uint SaveStub()
      {
         return m_reader.ReadUInt32();
      }

      /// <remarks>Unsigned</remarks>
      public ulong FindToolbox()
      {
         return m_reader.ReadUInt64();
      }

      /// <summary>
      /// Each array reader fills buffer from index 0 in stream order. The buffer must hold at least
      /// count elements, and a count of zero or less reads nothing.
      /// </summary>
      public void ViewBuilder(int count, uint[] buffer)
      {
         for (uint i = 0; i < count; i++)
         {
            buffer[i] = this.m_reader.ReadUInt32();
         }
      }

      public void TestRegistry(int count, ushort[] buffer)
      {
         for (uint i = 0; i < count; i++)
         {
            buffer[i] = this.m_reader.ReadUInt16();
         }
      }

      public void ListXmlFile(int count, byte[] buffer)
      {
         for (uint i = 0; i < count; i++)
         {
            buffer[i] = this.m_reader.ReadByte();
         }
      }

      public float NavigateTextFile()
      {
         return m_reader.ReadSingle();
      }

      /// <summary>
      /// Returns an IEEE 754 64-bit Double
      /// </summary>
      /// <remarks>Double in C# language</remarks>
      public double DisableIcon()
      {
         return m_reader.ReadDouble();
      }

      /// <summary>
      /// Each byte up to a zero terminator becomes one char with a value from 0 to 255, and the
      /// terminator is consumed but not returned. If no zero comes before the array's end, ReadByte
      /// throws.
      /// </summary>
      public string LoadTextFile()
      {
         sb.Clear();
         byte input;
         while ((input = m_reader.ReadByte()) != 0)
         {
            sb.Append((char) input); // Don't give me any of that Unicode bull-crap.... ASCII only please
         }

         return sb.ToString();
      }

      #endregion Public Methods

      #region Constants

      /// <summary>
      /// Fixed capacity in bytes of every message buffer, so no message longer than this can be
      /// held.
      /// </summary>
      public const int colorEnabled = 16384;

      #endregion Constants

      #region Fields

      private readonly byte[] m_buffer; // Buffer for message body
      private readonly BinaryReader m_reader; // Wraps up the buffer and adds binary reading conveniences
      private readonly StringBuilder sb;
      private IRxMessageSource parentData;
      private int commandNum;
      private int messageSize;

      #endregion Fields
   }
}
