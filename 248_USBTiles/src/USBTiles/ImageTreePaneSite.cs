namespace USBTiles
{
    using System;
    using System.Threading;

    using PRIRORA.NetworkTypes;

    using USBUtils;

    /// <summary>
    /// Tile group that sends its bitmap to a USB panel.
    /// </summary>
    public class ImageTreePaneSite : LineAttributePaneSite
    {
        /// <summary>
        /// The size of a bitmap block.
        /// </summary>
        public const int namesList = 0x30;

        /// <summary>
        /// The first captions for the controls.
        /// </summary>
        public const int firstOptions = 0x20;

        /// <summary>
        /// The number of bitmap blocks.
        /// </summary>
        private const byte blockCount = 4;
        
        /// <summary>
        /// The size of a block.
        /// </summary>
        private const byte blockSize = 48;

        /// <summary>
        /// The duration of the locking timer for the bitmap sync.
        /// </summary>
        private const int lockTime = 100;
        
        /// <summary>
        /// Lock object for the bitmap sync.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// The locking timer.
        /// </summary>
        private System.Threading.Timer lockTimer = null;

        /// <summary>
        /// Whether sync is locked.
        /// </summary>
        private bool isLocked = false;

        /// <summary>
        /// Whether a bitmap was held while sync was locked.
        /// </summary>
        private bool hasPending = false;

        /// <summary>
        /// The last bitmap sent.
        /// </summary>
        private byte[] lastBitmap = null;
        
        /// <summary>
        /// The bitmap held while sync is locked.
        /// </summary>
        private readonly byte[] pendingBitmap = new byte[0xc0];

        /// <summary>
        /// The bitmap of this group.
        /// </summary>
        private NetworkListPaneSite bitmap;

        /// <summary>
        /// Initialises a new instance of the <see cref="ImageTreePaneSite"/> class.
        /// </summary>
        /// <param name="childHandler">
        /// The emulator containing this group.
        /// </param>
        /// <param name="sessionPosition">
        /// The index of the group.
        /// </param>
        public ImageTreePaneSite(ResourceTreePaneSite childHandler, int sessionPosition)
            : base(childHandler, sessionPosition)
        {
            this.Bitmap = new NetworkListPaneSite();
            // The timer is created without being started; LockSync arms it as a one-shot each time
            // a bitmap is sent.
            this.lockTimer = new System.Threading.Timer(new TimerCallback(this.UnlockSync));
        }
        
        /// <summary>
        /// Gets the bitmap of this group.
        /// </summary>
        public NetworkListPaneSite Bitmap
        {
            get
            {
                return this.bitmap;
            }

            private set
            {
                this.bitmap = value;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ImageTreePaneSite()
        {
            if (this.lockTimer == null)
            {
                return;
            }
            // The timer is disposed in the finaliser and the field is cleared, so it cannot be
            // disposed twice.
            this.lockTimer.Dispose();
            this.lockTimer = null;
        }

        #region Public Methods

        /// <summary>
        /// Forces the whole bitmap to be sent again.
        /// </summary>
        public override void NavigateActivator()
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncLock, ref lockTaken);
                // Clearing the last bitmap makes the next send transmit all four blocks instead of
                // only the changed ones.
                this.lastBitmap = null;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncLock);
                }
            }

            this.ClearTextFile();
        }
        
        /// <summary>
        /// Update the bitmap.
        /// </summary>
        public void ClearTextFile()
        {
            this.ClearTextFile(this.Bitmap);
        }

        /// <summary>
        /// Update the bitmap.
        /// </summary>
        /// <param name="childHandler">
        /// The bitmap to send.
        /// </param>
        public void ClearTextFile(NetworkListPaneSite childHandler)
        {
            // While the lock is held, a new bitmap only replaces the pending copy; the timer
            // callback sends the latest one, so a quick series of updates ends in one send.
            lock (this.syncLock)
            {
                if (this.isLocked)
                {
                    childHandler.ChangeNetwork.CopyTo(this.pendingBitmap, 0);
                    this.hasPending = true;
                    return;
                }

                this.Bitmap = childHandler;
                this.SendBitmap(this.Bitmap.ChangeNetwork);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the changed blocks of the bitmap.
        /// </summary>
        /// <param name="newBitmap">
        /// The bitmap to send.
        /// </param>
        private void SendBitmap(byte[] newBitmap)
        {
            // The blocks are compared and sent from a private copy of the bitmap, so a drawing
            // call made during the send cannot change the data.
            byte[] localNetwork = new byte[0xc0];
            newBitmap.CopyTo(localNetwork, 0);
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncLock, ref lockTaken);
                // Each send restarts the 100 ms window, so later updates are held until that much
                // time passes without a send.
                this.LockSync();

                if (this.lastBitmap == null)
                {
                    for (uint i = 0; i < blockCount; i++)
                    {
                        this.SendBlock(localNetwork, i);
                    }

                    // A fresh buffer is allocated after a full send and then filled by the copy
                    // below, so it always matches what was sent.
                    this.lastBitmap = new byte[0xc0];
                }
                else
                {
                    for (uint i = 0; i < blockCount; i++)
                    {
                        if (!IsBlockUnchanged(this.lastBitmap, localNetwork, i))
                        {
                            this.SendBlock(localNetwork, i);
                        }
                    }
                }

                localNetwork.CopyTo(this.lastBitmap, 0);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncLock);
                }
            }
        }

        /// <summary>
        /// Check whether the data is the same in the specified block.
        /// </summary>
        /// <param name="previous">
        /// The previous bitmap.
        /// </param>
        /// <param name="current">
        /// The current bitmap.
        /// </param>
        /// <param name="block">
        /// The block index.
        /// </param>
        /// <returns>
        /// True if the blocks are the same.
        /// </returns>
        private static bool IsBlockUnchanged(byte[] previous, byte[] current, uint block)
        {
            // Block n covers bytes n*48 to n*48+47; for example, block 2 compares bytes 96 to 143.
            uint i = block * namesList;
            for (uint j = i + namesList; i < j; i++)
            {
                if (previous[i] != current[i])
                {
                    return false;
                }
            }

            return true;
        }  

        /// <summary>
        /// Sends a block of the bitmap.
        /// </summary>
        /// <param name="data">
        /// The bitmap.
        /// </param>
        /// <param name="block">
        /// The block index.
        /// </param>
        private void SendBlock(byte[] data, uint block)
        {
            bool lockTaken = false;
            try
            {
                // Packet building and sending lock the shared container, so packets from different
                // groups do not interleave.
                System.Threading.Monitor.Enter(this.containerInstance, ref lockTaken);
                StubSitePaneSite packet = StubSitePaneSite.ShowDockingPane((byte)28);
                packet.CloseSelection((byte)this.userDataAvailable);
                packet.CloseSelection((byte)block);
                packet.UncheckBuilder(data, (int)block * namesList, namesList);
                packet.SearchPackage();
                // The packet name includes the block number, so each block has its own name.
                string packetName = this.ExtractPartition(28) + "_" + block;
                this.idInstance.NavigateAddin(packetName, packet, true);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.containerInstance);
                }
            }
        }

        /// <summary>
        /// Sets the locking flag for the bitmap sync.
        /// </summary>
        private void LockSync()
        {
            this.isLocked = true;
            // A period of -1 makes the timer fire only once, 100 ms after the last lock.
            this.lockTimer.Change(lockTime, -1);
        }

        /// <summary>
        /// Clears the locking flag for the bitmap sync.
        /// </summary>
        /// <param name="state">
        /// The timer state.
        /// </param>
        private void UnlockSync(object state)
        {
            // The pending bitmap is sent only when one was held during the lock, and sending it
            // starts another lock.
            lock (this.syncLock)
            {
                this.isLocked = false;
                if (!this.hasPending)
                {
                    return;
                }

                this.hasPending = false;
                this.SendBitmap(this.pendingBitmap);
            }
        }
        #endregion
        
        /// <summary>
        /// Open the banked gain window
        /// </summary>
        /// <param name="childHandler">
        /// Whether to create the band gain window even if it is already open.
        /// </param>
        public void ChangeGroup(bool childHandler)
        {
            StubSitePaneSite packet = StubSitePaneSite.ShowDockingPane(44);
            packet.CloseSelection((byte)this.userDataAvailable);
            packet.CloseSelection((byte)(childHandler ? 1 : 0));

            packet.SearchPackage();
            this.idInstance.NavigateAddin(this.ExtractPartition(44), packet, false);
        }
    }
}
