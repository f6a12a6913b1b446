namespace USBTiles {
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using PRIRORA.TempestSerialProtocol;
    using Utils;

    /// <summary>
    /// Tile display bitmap sender; all displays share one background thread and queue.
    /// </summary>
    public abstract class DomainManagerServerLayout : BuilderResolverServerLayout {
        /// <summary>
        /// Number of bytes in one page of the bitmap.
        /// </summary>
        private readonly byte pageWidth;

        /// <summary>
        /// Number of pages of eight pixel rows in the bitmap.
        /// </summary>
        private readonly int pageCount;

        /// <summary>
        /// Bitmap optionally provided if the bitmap to send is not the normal one.
        /// </summary>
        private ProcessConverterServerLayout overrideBitmap;

        /// <summary>
        /// Bytes of the previously sent bitmap.
        /// </summary>
        private byte[] previousBytes;

        /// <summary>
        /// Non-zero when the next send must include every page.
        /// </summary>
        private int fullSendRequested;

        /// <summary>
        /// Queue of tile displays waiting for their bitmap to update.
        /// </summary>
        private static readonly Queue<DomainManagerServerLayout> PendingDisplays = new Queue<DomainManagerServerLayout>();

        /// <summary>
        /// Map of tile displays to bitmaps to send on them.
        /// </summary>
        private static readonly Dictionary<DomainManagerServerLayout, ProcessConverterServerLayout.PathConverterServerLayout> PendingBitmaps = new Dictionary<DomainManagerServerLayout, ProcessConverterServerLayout.PathConverterServerLayout>();

        /// <summary>
        /// Shared object for lock.
        /// </summary>
        private static readonly object PendingLock = new object();

        /// <summary>
        /// Signalling mechanism for thread to update display.
        /// </summary>
        private static readonly AutoResetEvent PendingSignal = new AutoResetEvent(false);

        /// <summary>
        /// Bitmap to send to the display.
        /// </summary>
        private ProcessConverterServerLayout bitmap;

        /// <summary>
        /// Initializes static members of the DomainManagerServerLayout class.
        /// </summary>
        static DomainManagerServerLayout() {
            // Background thread so it does not keep the process alive; below normal priority so
            // bitmap traffic yields to other work.
            var thdInitializeTileDisplays = new Thread(SendBitmapThread) {
                IsBackground = true,
                Name = "TileBitmapDisplay Send bitmap over USB thread",
                Priority = ThreadPriority.BelowNormal
            };
            thdInitializeTileDisplays.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(thdInitializeTileDisplays);
        }

        /// <summary>
        /// Initializes a new instance of the DomainManagerServerLayout class.
        /// </summary>
        /// <param name="connection">
        /// Connection to send the bitmap over.
        /// </param>
        /// <param name="address">
        /// Address of the display.
        /// </param>
        /// <param name="width">
        /// Width of the display in pixels.
        /// </param>
        /// <param name="height">
        /// Height of the display in pixels.
        /// </param>
        protected DomainManagerServerLayout(MenuItemAttributeServerLayout connection, int address, int width, int height)
            : base(connection, address) {
            this.Bitmap = new ProcessConverterServerLayout(width, height);
            this.OverrideBitmap = null;
            this.pageWidth = (byte)width;
            this.pageCount = height / 8;
        }

        /// <summary>
        /// Gets the bitmap to send to the display.
        /// </summary>
        public ProcessConverterServerLayout Bitmap {
            get {
                return this.bitmap;
            }

            private set {
                this.bitmap = value;
            }
        }

        /// <summary>
        /// Gets the bitmap that is sent to the display, overriding <see cref="Bitmap"/> temporarily.
        /// </summary>
        private ProcessConverterServerLayout OverrideBitmap {
            get {
                return this.overrideBitmap;
            }

            set {
                this.overrideBitmap = value;
            }
        }

        public int FreeLine {
            get {
                return this.Bitmap.outputLength;
            }
        }

        public int ReplaceDisk {
            get {
                return this.Bitmap.handlerDisposed;
            }
        }

        /// <summary>
        /// Send the whole bitmap to display.
        /// </summary>
        public override void IncreaseWindow() {
            // Requesting a full send forces every page to be sent, not just changed ones.
            Interlocked.Exchange(ref this.fullSendRequested, 1);
            this.QueueUpdate();
        }

        /// <summary>
        /// Send bitmap to display.
        /// </summary>
        public void InsertEditor() {
            // While an override bitmap is set, updates of the normal bitmap are not sent.
            if (this.OverrideBitmap == null) {
                this.QueueUpdate();
            }
        }

        /// <summary>
        /// Send overridden bitmap to display.
        /// </summary>
        /// <param name="overridingBitmap">
        /// The overriding bitmap to send to the display.
        /// </param>
        public void InsertEditor(ProcessConverterServerLayout overridingBitmap) {
            this.OverrideBitmap = overridingBitmap;
            this.QueueUpdate();
        }

        /// <summary>
        /// Queue tile display to update.
        /// </summary>
        private void QueueUpdate() {
            // A snapshot is taken now, so later bitmap changes need another queue call.
            var outputBitmap = this.OverrideBitmap ?? this.Bitmap;
            var sendTileBitmapInfo = outputBitmap.UnregisterTextFile();

            lock (PendingLock) {
                // Each display is queued at most once and only its latest bitmap is kept, so
                // bursts of updates collapse into one send.
                if (!PendingBitmaps.ContainsKey(this)) {
                    PendingDisplays.Enqueue(this);
                }

                PendingBitmaps[this] = sendTileBitmapInfo;
            }

            PendingSignal.Set();
        }

        /// <summary>
        /// Command 0x2c with one byte, 1 to enable and 0 to disable.
        /// </summary>
        public void NavigateStream(bool enable) {
            var message = OptionsSerializerServerLayout.ProcessTextFile(0x2c);
            message.ListDeployment((byte)this.wrapperDisposed);
            message.ListDeployment((byte)(enable ? 1 : 0));
            message.TestPath();
            this.activeManager.TogglePath(this.UnregisterTextFile(0x2c), message, false);
        }

        /// <summary>
        /// Send bitmap to display.
        /// </summary>
        /// <param name="bitmapInfo">
        /// The bitmap to send to the display.
        /// </param>
        private void SendBitmap(ProcessConverterServerLayout.PathConverterServerLayout bitmapInfo) {
            // Only pages that differ from the previously sent bytes are sent; example: a display 8
            // pixels high has one page.
            var pathBytes = ProcessConverterServerLayout.CloseWindow(bitmapInfo);
            var nextPreviousBytes = this.previousBytes;
            if (Interlocked.Exchange(ref this.fullSendRequested, 0) != 0 || nextPreviousBytes == null) {
                for (var page = 0; page < this.pageCount; page++) {
                    this.SendPage(pathBytes, page, this.pageWidth);
                }
            }
            else {
                for (var page = 0; page < this.pageCount; page++) {
                    if (!SegmentsEqual(nextPreviousBytes, pathBytes, page, this.pageWidth)) {
                        this.SendPage(pathBytes, page, this.pageWidth);
                    }
                }
            }

            this.previousBytes = pathBytes;
        }

        /// <summary>
        /// Compares a segment of the second array with the corresponding segment of the first array.
        /// </summary>
        /// <param name="first">
        /// The first array to compare.
        /// </param>
        /// <param name="second">
        /// The second array to compare.
        /// </param>
        /// <param name="segment">
        /// The index of which segment to compare. Offset in bytes is this times <paramref name="length"/>.
        /// </param>
        /// <param name="length">
        /// The length of a segment to compare.
        /// </param>
        /// <returns>
        /// True if the segments of both arrays are identical.
        /// </returns>
        private static bool SegmentsEqual(byte[] first, byte[] second, int segment, byte length) {
            // Example: segment 2 with length 128 compares bytes 256 to 383.
            var nextIndex = segment * length;
            var endIndex = nextIndex + length;
            for (var index = nextIndex; index < endIndex; index++) {
                if (first[index] != second[index]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Send bitmap rows to display.
        /// </summary>
        /// <param name="bitmapBytes">
        /// The bitmap to send to the display.
        /// </param>
        /// <param name="page">
        /// The tile line to upload.
        /// </param>
        /// <param name="length">
        /// The number of bytes in a line.
        /// </param>
        private void SendPage(byte[] bitmapBytes, int page, byte length) {
            OptionsSerializerServerLayout message;
            lock (this.firstName) {
                message = OptionsSerializerServerLayout.ProcessTextFile(0x1c);
                message.ListDeployment((byte)this.wrapperDisposed);
                message.ListDeployment((byte)page);
                message.FindStore(bitmapBytes, page * length, length);
                message.TestPath();
                // The page number is part of the key so each page has its own message.
                var key = string.Format("{0}_{1}", this.UnregisterTextFile(0x1c), page);
                this.activeManager.TogglePath(key, message, true);
            }
        }

        /// <summary>
        /// Thread for updating tile displays with new bitmaps when they arrive.
        /// </summary>
        private static void SendBitmapThread() {
            ToolbarEventArgsServerLayout.UncheckMethod();

            DomainManagerServerLayout display;
            ProcessConverterServerLayout.PathConverterServerLayout bitmapInfo;
            do {
                // One signal may cover several queued displays, so the inner loop drains the queue
                // before waiting again.
                PendingSignal.WaitOne();

                do {
                    lock (PendingLock) {
                        if (PendingDisplays.Any()) {
                            display = PendingDisplays.Dequeue();
                            bitmapInfo = PendingBitmaps[display];
                            PendingBitmaps.Remove(display);
                        }
                        else {
                            display = null;
                            bitmapInfo = null;
                        }
                    }

                    // Sending happens outside the lock so new updates can be queued meanwhile.
                    display?.SendBitmap(bitmapInfo);
                } while (display != null);
            } while (true);
        }
    }
}
