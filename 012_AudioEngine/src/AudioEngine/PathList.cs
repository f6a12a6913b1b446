using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;




namespace AudioEngine
{
    /// <summary>
    /// Receive message wrapper - (over)used to write/read messages to/from binary message packets.
    /// <remarks> Provides a context for acting on binary messages.
    /// Handy for adding message write/read methods to RX messages.
    /// Note that RxMessages are recycled - RxMessage instances
    /// are kept in a cache, and handed out
    /// when new messages arrive. You need to call PathList.DeployAspect
    /// when done with an instance, to return it to the cache.
    /// </remarks>
    /// </summary>
    internal class PathList : StubOptionsServerLayout
    {
        #region Class data

        /// <summary>
        /// Message buffers will (per input message pump/channel) - limit message size to 16k
        /// If you transmit more than this, you must make this buffer bigger yourself.
        /// </summary>
        public const int nextPropStore = 16384;

        private readonly byte[] buffer;                                   // Used as raw memory for the message contents.
        /// <summary>
        /// The MemoryStream wraps the whole buffer, so its length is always 16384 bytes. Reads are
        /// not stopped at MessageSize, only at the end of the buffer.
        /// </summary>
        private readonly BinaryReader reader;                             // Reads from the fixed length buffer
        private readonly StringBuilder stringBuilder;                     // To allow strings to be assembled (while UnPacking msgs)
        private RegistrySite remoteNode;
        private int commandNum;
        private int messageSize;

        /// <summary>
        /// R/x message.
        /// </summary>
        public PathList()
        {
            buffer = new byte[nextPropStore];
            MessageSize = 0;

            reader = new BinaryReader(new MemoryStream(buffer));
            reader.BaseStream.Position = 0;

            stringBuilder = new StringBuilder(128);
        }

        /// <summary>
        /// Number of RX msgs that weren't returned - helps to catch problems where code forgot to call PathList.DeployAspect
        /// Problem examples: RX msgs are recycled, so can fill up unexpectedly? Or excess of RX msgs gets rented
        /// by something that holds onto them for too long, eventually starving message handling?
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.PathList", true);
        /// <summary>
        /// Instances are recycled through this pool, so a rented message can still hold state from
        /// its previous use until Reset is called.
        /// </summary>
        private static readonly SolutionListServerLayout<PathList> pool = new SolutionListServerLayout<PathList>();
        private static int rentedCount = 0;

        /// <summary>
        /// Rents an RX msg.
        /// </summary>
        /// <returns> The receive message.</returns>
        public static PathList ProcessTextFile(RegistrySite sender)
        {
            // Counts the instance as rented before taking it from the pool, so the count already
            // includes it when the caller gets it.
            Interlocked.Increment(ref rentedCount);
            PathList obj = pool.SearchPartition();
            // Records the sender so that a reply can be addressed back to the node that sent the
            // message.
            obj.remoteNode = sender;
            return obj;
        }

        #endregion

        /// <summary>
        /// Returns an RX msg.
        /// </summary>
        public static void DeployAspect(PathList message)
        {
            // The message goes back into the pool before the count drops. A caller must not touch
            // it after this call, because it may be handed out again at once.
            pool.DeployIcon(message);

            Interlocked.Decrement(ref rentedCount);
            // More than 16 messages out at once is treated as a likely leak and only produces a
            // warning. A negative count means a message was returned twice or was never rented.
            if (rentedCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", rentedCount);
            }
            else
                if (rentedCount < 0)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
                }
        }


        /// <summary>
        /// Clear internal buffer (so the reader starts from the beginning)
        /// </summary>
        public void  Reset()
        {
            // Rewinds to the start and clears the size and sender, so no data from the previous
            // message is read by the next user.
            MessageSize = 0;
            reader.BaseStream.Position = 0;
            remoteNode = null;
        }

        /// <summary>
        /// dispose of internal resources
        /// </summary>
        public void Free()
        {
        }


        /// <summary>
        /// The remote peer node id.
        /// to know where to repond back.
        /// </summary>
        public RegistrySite DisposeWindow
        {
            get { return remoteNode; }
        }


        /// <summary>
        /// Gets raw byte buffer (from which all RP read calls take from)
        /// </summary>
        public byte[] RemoveResource
        {
            get { return buffer; }
        }


        /// <summary>
        /// Gets command no - well doesn't get but sets/updates command no
        /// </summary>
        public int CommandNum
        {
            internal set { commandNum = value; }
            get { return commandNum; }
        }

        /// <summary>
        /// Gets the message size.
        /// </summary>
        internal int MessageSize
        {
            get { return messageSize; }
            set { messageSize = value; }
        }


        #region BinaryReader wrapper


        /// <summary>
        /// Returns number of bytes until end of stream
        /// </summary>
        public int FormatDialog
        {
            get
            {
                // MessageSize minus the current position. For example, a size of 40 read up to
                // position 12 leaves 28. If reads have gone past MessageSize, the result is
                // negative.
                return (int)(MessageSize - reader.BaseStream.Position);
            }
        }


        /// <summary>
        /// Skips ahead no. of bytes.
        /// </summary>
        public void DisconnectEditor(int count)
        {
            // Only moves the position. Nothing is checked against MessageSize, so skipping too far
            // shows up only on a later read.
            reader.BaseStream.Position += count;
        }


        /// <summary>
        /// Reads the next boolean
        /// </summary>
        public Boolean GenerateOutline()
        {
            // BinaryReader reads multi-byte values little-endian, so the sender must use the same
            // byte order.
            return reader.ReadBoolean();
        }


        /// <summary>
        /// Reads the next byte
        /// </summary>
        public byte ClearMenu()
        {
            return reader.ReadByte();
        }


        /// <summary>
        /// Reads the next UInt16
        /// </summary>
        public UInt16 SaveMenu()
        {
            return reader.ReadUInt16();
        }



        /// <summary>
        /// Reads the next Int32.
        /// </summary>
        public Int32 IncreaseWindow()
        {
            return reader.ReadInt32();
        }


        /// <summary>
        /// Reads the next UInt32.
        /// </summary>
        public UInt32 TestClient()
        {
            return reader.ReadUInt32();
        }

        /// <summary>
        /// Reads the next UInt64.
        /// </summary>
        public UInt64 RebuildNetwork()
        {
            return reader.ReadUInt64();
        }


        /// <summary>
        /// Reads count UInt32s, into values, from current stream position
        /// </summary>
        public void ClearFile( int count, UInt32[] values )
        {
            // values must hold at least count entries. A count of zero or less reads nothing.
            for (UInt32 i = 0; i < count; i++)
            {
                values[i] = reader.ReadUInt32();
            }
        }

        /// <summary>
        /// Reads count UInt16s, into values, from current stream position
        /// </summary>
        public void DisposeOutline(int count, UInt16[] values)
        {
            for (UInt32 i = 0; i < count; i++)
            {
                values[i] = reader.ReadUInt16();
            }
        }


        /// <summary>
        /// Reads count bytes, into values, from current stream position
        /// </summary>
        public void RegisterView(int count, byte[] values)
        {
            for (UInt32 i = 0; i < count; i++)
            {
                values[i] = reader.ReadByte();
            }
        }


        /// <summary>
        /// Reads the next float.
        /// </summary>
        public float UnregisterTextFile()
        {
            return reader.ReadSingle();
        }


        /// <summary>
        /// Reads the next double.
        /// </summary>
        public double CloseWindow()
        {
            return reader.ReadDouble();
        }


        /// <summary>
        /// Reads the next string.
        /// </summary>
        public String RebuildCondition()
        {
            stringBuilder.Clear();
            byte t;
            // Reads a zero-terminated string. Each byte becomes one char, so only single-byte
            // characters come through as sent. If there is no terminator, reading continues to the
            // end of the buffer and then throws EndOfStreamException.
            while ((t = reader.ReadByte()) != 0)
            {
                stringBuilder.Append((char)t);
            }

            return stringBuilder.ToString();
        }


        #endregion
    }
}
