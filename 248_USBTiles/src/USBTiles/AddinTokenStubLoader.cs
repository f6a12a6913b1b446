/*
 * Sends each tile's bitmap over the USB connection from one shared background thread, sending only
 * the segments that changed since the last send. QueueTransmission takes the override bitmap, or
 * Bitmap when there is none, and stores the result of its CloneDevice call for this instance in a
 * static dictionary. It queues the instance at most once and signals the thread, so a newer
 * request made before the thread runs replaces the older one. The thread empties the queue and
 * calls SendBitmap, which compares the bytes with lastSentStatus and sends the segments that
 * differ as message type 28. SearchConfig clears lastSentStatus and bumps a generation counter, so
 * the next send covers every segment.
 */
using Options;
using PRIRORA.SerialFramework;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    public abstract class AddinTokenStubLoader : TeltanexResolverStubLoader
    {
        private byte[] lastSentStatus = null;
        private readonly object statusLock = new object();
        /// <summary>
        /// Incremented by SearchConfig so that a SendBitmap already running during the reset does
        /// not store its result; lastSentStatus stays null and the next send repeats every segment.
        /// </summary>
        private int statusGeneration;
        private readonly byte segmentSize;
        private readonly int segmentCount;

        private static readonly object pendingLock = new object();
        /// <summary>
        /// Holds each instance with outstanding work exactly once, in request order, while
        /// pendingBitmaps keeps only the newest bitmap for it.
        /// </summary>
        private static readonly Queue<AddinTokenStubLoader> pendingQueue = new Queue<AddinTokenStubLoader>();

        private static readonly Dictionary<AddinTokenStubLoader, FormAttributeStubLoader.DomainTableStubLoader> pendingBitmaps = new Dictionary<AddinTokenStubLoader,FormAttributeStubLoader.DomainTableStubLoader>();
        /// <summary>
        /// Wakes the transmit thread; because the thread empties the whole queue after each wake,
        /// several Set calls made before it runs are enough.
        /// </summary>
        private static readonly AutoResetEvent pendingEvent = new AutoResetEvent(false);

        private FormAttributeStubLoader bitmap;
        private FormAttributeStubLoader overrideBitmap;

        /// <summary>
        /// Creates the status reporting thread that performs the transmissions onto the USB
        /// bus.
        /// </summary>
        static AddinTokenStubLoader()
        {
            // A single background thread serves every instance and is started once by the static
            // constructor; being a background thread, it does not keep the process alive.
            var updateThread = new Thread(TransmitThread)
                                    {
                                        IsBackground = true,
                                        Name = "TileBitmapDisplay Send bitmap over USB thread",
                                        Priority = ThreadPriority.BelowNormal
                                    };
            updateThread.Start();
            // Report the thread identifier to the stack tracing code
            StoreEventArgsStubLoader.QuoteOptions(updateThread);
        }

        protected AddinTokenStubLoader(ComponentTableStubLoader connection, int index, int width, int height)
            : base(connection, index)
        {
            Bitmap = new FormAttributeStubLoader(width, height);
            m_overrideBitmap = null;
            // Each segment is width bytes and there are height / 8 of them; for example, a 128 by
            // 64 bitmap gives 8 segments of 128 bytes, and segment n starts at byte n *
            // segmentSize.
            segmentSize = (byte)width;
            segmentCount = height / 8;
        }

        public FormAttributeStubLoader Bitmap { get { return bitmap; } private set { bitmap = value; } }
        private FormAttributeStubLoader m_overrideBitmap { get { return overrideBitmap; } set { overrideBitmap = value; } }
        public int CloneDevice { get { return Bitmap.containerCollection; } }
        public int ExtractQueue { get { return Bitmap.categoryEnabled; } }

        /// <summary>
        /// Send the bitmap for the next time.
        /// </summary>
        public override void SearchConfig()
        {
            // The reset and the generation bump happen together under statusLock, which is the
            // lock SendBitmap uses to read and store the status.
            lock (statusLock)
            {
                lastSentStatus = null;
                statusGeneration++;
            }
            QueueTransmission();
        }

        /// <summary>
        /// Initiates the bitmap transmission, if no override bitmap is set.
        /// </summary>
        public void CloneServer()
        {
            if (m_overrideBitmap == null)
            {
                QueueTransmission();
            }
        }

        /// <summary>
        /// Initiates the bitmap transmission, using the specified bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        public void CloneServer(FormAttributeStubLoader bitmap)
        {
            m_overrideBitmap = bitmap;
            QueueTransmission();
        }

        /// <summary>
        /// Makes a transmission pending request to the bitmap transmission status thread.
        /// </summary>
        private void QueueTransmission()
        {
            // While an override bitmap is set, it takes the place of Bitmap in every transmission.
            var sourceBitmap = m_overrideBitmap ?? Bitmap;
            var bitmapToSend = sourceBitmap.CloneDevice();
            lock (pendingLock)
            {
                // The instance is enqueued only when it has no pending entry yet; otherwise only
                // its bitmap is replaced, so the queue never holds duplicates and the newest
                // bitmap wins.
                if (!pendingBitmaps.ContainsKey(this))
                {
                    pendingQueue.Enqueue(this);
                }
                pendingBitmaps[this] = bitmapToSend;
            }
            // Signalled outside the lock; the thread reads the queue again under pendingLock
            // before acting.
            pendingEvent.Set();
        }

        public void FindMenu(bool blank)
        {
            // Message type 44 carries the index and a 1 or 0 blank flag, and its id from
            // FreeAddin(44) is the same on every call for this instance.
            PluginTokenStubLoader toolMessage = PluginTokenStubLoader.ListMemory(44);
            toolMessage.OrderLine((byte)this.childUrl);
            toolMessage.OrderLine((byte)(blank ? 1 : 0));
            toolMessage.SearchComponent();
            parentVersion.SavePage(FreeAddin(44), toolMessage, false);
        }

        /// <summary>
        /// Send the next bitmap over USB to the screen.
        /// </summary>
        /// <param name="bitmapToSend"></param>
        private void SendBitmap(FormAttributeStubLoader.DomainTableStubLoader bitmapToSend)
        {
            // The previous status and the generation are read under the lock, but segments are
            // sent without holding it, so SearchConfig can reset the status while a send is in
            // progress.
            byte[] newStatus = FormAttributeStubLoader.ExtractQueue(bitmapToSend);
            byte[] previousStatus;
            int generation;
            lock (statusLock)
            {
                previousStatus = lastSentStatus;
                generation = statusGeneration;
            }
            // Null after construction or after SearchConfig, so every segment is sent.
            if (previousStatus == null)
            {
                // no previous status - send command for all segments
                for (var segment = 0; segment < segmentCount; segment++)
                {
                    SendSegment(newStatus, segment, segmentSize);
                }
            }
            else
            {
                // compare segment by segment
                for (var segment = 0; segment < segmentCount; segment++)
                {
                    if (!SegmentEquals(previousStatus, newStatus, segment, segmentSize))
                    {
                        // segment differs - needs send
                        SendSegment(newStatus, segment, segmentSize);
                    }
                }
            }
            lock (statusLock)
            {
                // The new status is stored only when no reset happened during the send; otherwise
                // it stays null and the next bitmap is sent in full.
                if (generation == statusGeneration)
                {
                    lastSentStatus = newStatus;
                }
            }
        }

        private static bool SegmentEquals(byte[] previous, byte[] current, int segment, byte size)
        {
            // For example, segment 2 with size 128 compares indices 256 to 383.
            var start = segment * size;
            var end = start + size;
            for (var i = start; i < end; i++)
            {
                if (previous[i] != current[i])
                {
                    return false;
                }
            }
            return true;
        }

        private void SendSegment(byte[] status, int segment, byte size)
        {
            // userDataID is the per-instance lock object from the base class, so messages for one
            // instance are built and sent one at a time.
            lock (userDataID)
            {
                var toolMessage = PluginTokenStubLoader.ListMemory(28);
                toolMessage.OrderLine((byte)childUrl);
                toolMessage.OrderLine((byte)segment);
                toolMessage.InsertConfig(status, (segment * size), size);
                toolMessage.SearchComponent();
                // Adds the segment number to the FreeAddin(28) id, for example "28_3_5" for
                // instance number 3 and segment 5, so each segment gets its own id.
                var id = String.Format("{0}_{1}", FreeAddin(28), segment);
                parentVersion.SavePage(id, toolMessage, true);
            }
        }

        private static void TransmitThread()
        {
            // Report the thread identifier to the stack tracing code
            StoreEventArgsStubLoader.QuoteOptions();

            while (true)
            {
                AddinTokenStubLoader inst;
                FormAttributeStubLoader.DomainTableStubLoader bitmapToSend;
                // Waits for a signal, then dequeues until the queue is empty; the dictionary entry
                // is removed together with the dequeue, so a new request queues the instance
                // again.
                pendingEvent.WaitOne();
                // Service any requests queued for the tile.
                do
                {
                    bitmapToSend = null;
                    lock (pendingLock)
                    {
                        if (pendingQueue.Any())
                        {
                            inst = pendingQueue.Dequeue();
                            bitmapToSend = pendingBitmaps[inst];
                            pendingBitmaps.Remove(inst);
                        }
                        else
                        {
                            inst = null;
                        }
                    }
                    if (inst != null)
                    {
                        // SendBitmap runs outside pendingLock, so new requests can be queued while
                        // a transfer is in progress.
                        inst.SendBitmap(bitmapToSend);
                    }
                } while (inst != null);
            }
        }
    }
}
