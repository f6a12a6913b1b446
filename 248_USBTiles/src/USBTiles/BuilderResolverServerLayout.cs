namespace USBTiles {
    using System.Threading;

    /// <summary>
    /// Base for addressed hardware items sharing one connection; each instance gets a unique number
    /// used in message keys.
    /// </summary>
    public abstract class BuilderResolverServerLayout {
        /// <summary>
        /// Number of instances created so far.
        /// </summary>
        private static int instanceCounter;

        /// <summary>
        /// Unique number of this instance.
        /// </summary>
        protected readonly int syncObjectCache;

        /// <summary>
        /// Connection to send messages over.
        /// </summary>
        protected readonly MenuItemAttributeServerLayout activeManager;

        /// <summary>
        /// Address of the hardware item.
        /// </summary>
        protected readonly int wrapperDisposed;

        /// <summary>
        /// Shared object for lock.
        /// </summary>
        protected readonly object firstName;

        protected BuilderResolverServerLayout(MenuItemAttributeServerLayout connection, int address) {
            // Interlocked keeps the numbers unique when instances are created on several threads.
            this.syncObjectCache = Interlocked.Increment(ref instanceCounter);
            this.activeManager = connection;
            this.wrapperDisposed = address;
            this.firstName = new object();
        }

        public int RegisterView {
            get {
                return this.wrapperDisposed;
            }
        }

        public abstract void IncreaseWindow();

        /// <summary>
        /// The key combines the command byte and the instance number, so each command of each
        /// instance gets its own key; example: command 29 on instance 3 gives "29_3".
        /// </summary>
        public string UnregisterTextFile(byte command) {
            return string.Format("{0}_{1}", command, this.syncObjectCache);
        }
    }
}
