/*
 * Holds one incoming message in a fixed 16 KB byte buffer and reads typed values from it in order
 * through a BinaryReader whose position every read method shares. Instances come from one static
 * pool. SearchBookmark takes an instance and attaches its source. The caller then fills the
 * buffer, sets MessageSize and reads forward, and finally hands the instance back through
 * ProcessDialog. A shared counter tracks instances taken but not yet returned and logs when the
 * count looks unbalanced, while Reset clears the size, position and source so a reused instance
 * starts empty.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;
using CommandMap = System.Collections.Generic.Dictionary<PRIRORA.AudioEngineLib.RxMsgParameterHandle, System.Collections.Generic.List<System.Tuple<System.Reflection.MethodInfo, object>>>;
using Topic = System.ValueTuple<PRIRORA.AudioEngineLib.RxMsgParameterHandle, PRIRORA.AudioEngineLib.ISendsToConnections>;
using static PRIRORA.AudioEngineLib.SUtils;
using System.Text;

namespace AudioEngine
{
    /// <summary>
    ///     Memory pool specifically for RxMessage.
    /// </summary>
    /// <seealso cref="IMemoryPoolable" />
    class DeviceConverter : IMemoryPoolable
    {
        static readonly SeverityTraceSource Logger = new SeverityTraceSource("AudioEngine.DeviceConverter");

        /// <summary>
        ///     In bytes. Account for largest message coming in, with plenty of room.
        /// </summary>
        public const int MaxRxMessageSize = 16 * 1024;
        static readonly MemoryPool<DeviceConverter> Pool = new MemoryPool<DeviceConverter> (true);
        /// <summary>
        /// Counts instances taken minus instances returned; it changes only through Interlocked, so
        /// concurrent callers don't lose updates.
        /// </summary>
        static int InstanceCount = 0;
        // -- Private
        readonly byte[]                             _messageData;
        readonly BinaryReader                       _messageReader;
        readonly StringBuilder                      _stringBuilder;
        IRxMessageSource                            _source;
        int                                         _commandNum;
        int                                         _messageSize;
        // -- Ctors
        public DeviceConverter ()
        {
            _messageData        = new byte [MaxRxMessageSize];
            MessageSize         = 0;
            // The stream wraps the whole buffer, so its length is always MaxRxMessageSize. Reads
            // therefore stop at the end of the buffer, not at MessageSize, and a read at the
            // buffer end throws EndOfStreamException.
            _messageReader      = new BinaryReader (new MemoryStream (_messageData));
            _messageReader.BaseStream.Position = 0;
            _stringBuilder = new StringBuilder(128);
        }

        // -- API

        /// <summary>
        ///     Get a new instance.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DeviceConverter         SearchBookmark                     (IRxMessageSource source)
        {
            Interlocked.Increment (ref InstanceCount);
            DeviceConverter message             = Pool.Get ();
            // Only the source is set here; the caller must still write the message bytes and
            // MessageSize before reading.
            message._source                     = source;
            return message;
        }

        /// <summary>
        ///     Return the given isntance to the pool for reuse.
        /// </summary>
        /// <param name="instance"></param>
        public static void                      ProcessDialog                   (DeviceConverter instance)
        {
            Pool.Free (instance);
            Interlocked.Decrement (ref InstanceCount);
            // The count is checked after the decrement: 17 or more outstanding logs a warning, and
            // a negative count means more returns than takes, which logs an error.
            if (InstanceCount > 16)
            {
                Logger.TraceEvent (TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", InstanceCount);
            }
            else if (InstanceCount < 0)
            {
                Logger.TraceEvent (TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        ///     IMemoryPoolable, Reset.
        /// </summary>
        public void                         Reset ()
        {
            // The buffer bytes stay in place; only the size, the read position and the source go
            // back to their empty state.
            MessageSize                     = 0;
            _messageReader.BaseStream.Position = 0;
            _source                         = null;
        }

        /// <summary>
        ///     IMemoryPoolable, free buffers, that sort of thing.
        /// </summary>
        public void                         Free ()
        {
        }

        // -- Properties
        /// <summary>
        ///     If you need to modify the actual message in your first onion layer (like to add some stamp
        ///     of some kind), use this property and cast to what you know it to be.
        /// </summary>
        public IRxMessageSource                 UpdateReference               => _source;
        /// <summary>
        /// Returns the buffer array itself, so writers fill it in place; at most MaxRxMessageSize
        /// bytes fit.
        /// </summary>
        public byte[]                           FreeOutline                  => _messageData;
        public int                              CommandNum                  { get => _commandNum; internal set => _commandNum = value; }
        internal int                            MessageSize                 { get => _messageSize; set => _messageSize = value;  }
        /// <summary>
        /// Bytes left to read. With MessageSize 20, SortGroup and FreeServer read 4 + 2 bytes,
        /// leaving the position at 6 and giving 14. The value goes negative if reads pass
        /// MessageSize.
        /// </summary>
        public int                              UncheckReference               => (int) (MessageSize - _messageReader.BaseStream.Position);
        // -- Methods
        public void                             LoadQueue                   (int count) => _messageReader.BaseStream.Position += count;
        /// <summary>
        /// Each read is little-endian, as BinaryReader defines, and advances the shared position by
        /// the size of the value read.
        /// </summary>
        public bool                             EnableClient                     ()      => _messageReader.ReadBoolean ();
        public byte                             RegisterResource                     ()      => _messageReader.ReadByte ();
        public ushort                           FreeServer                     ()      => _messageReader.ReadUInt16 ();
        public int                              SortGroup                      ()      => _messageReader.ReadInt32 ();
        public uint                             UpdateActivity                     ()      => _messageReader.ReadUInt32 ();
        public ulong                            ClosePackage                     ()      => _messageReader.ReadUInt64 ();
        /// <summary>
        /// Fills dest from index 0 with count values read in order. dest must hold at least count
        /// entries, and a count of zero or less reads nothing.
        /// </summary>
        public void                         DisposeAssembly                 (int count, uint[] dest)    { for (uint i = 0u; i < count; ++i) dest [i] = _messageReader.ReadUInt32 (); }
        public void                         RemovePartition                (int count, ushort[] dest)      { for (uint i = 0u; i < count; ++i) dest [i] = _messageReader.ReadUInt16 (); }
        public void                         OpenActivity                 (int count, byte[] dest)        { for (uint i = 0u; i < count; ++i) dest [i] = _messageReader.ReadByte (); } 
        public float                            ReplacePath                      ()      => _messageReader.ReadSingle ();
        public double                           InsertFunction ()      => _messageReader.ReadDouble ();

        /// <summary>
        /// Reads a zero-terminated string and consumes the terminator. Each byte maps to the char
        /// with the same code, so bytes above 127 become Latin-1 characters, not UTF-8. With no
        /// zero byte before the buffer end, it throws EndOfStreamException.
        /// </summary>
        public string           FormatMenu()
        {
            _stringBuilder.Clear();

            byte x;
            while ((x = _messageReader.ReadByte()) != 0)
            {
                _stringBuilder.Append((char)x);
            }

            return _stringBuilder.ToString();
        }
    }
}
