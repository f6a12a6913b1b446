namespace PRIRORA.RoutingEngine
{
    public class CommandQueuePaneSite : PRIRORA.SolraLor.Connections.AllocationSpecifier
    {
        /// <summary>
        /// Null means no slot chosen yet. Any short value, including zero or a negative number,
        /// counts as set.
        /// </summary>
        private System.Nullable<short> idInstance;
        private XmlFileTablePaneSite userDataAvailable;

        public CommandQueuePaneSite(PRIRORA.SolraLor.Connections.Connection childHandler, PRIRORA.SolraLor.Signals sessionPosition)
            : base(childHandler, sessionPosition)
        {
        }

        /// <summary>
        /// Gets or sets the slot the command will be send to this slot number. Can only be set once.
        /// </summary>
        public short OrderDisk
        {
            get
            {
                if (!idInstance.HasValue)
                {
                    throw new System.InvalidOperationException("Slot has not been set.");
                }
                return idInstance.Value;
            }
            set
            {
                // Any second assignment throws, even one repeating the stored value, so the first
                // slot written stays fixed for this object's lifetime.
                if (idInstance.HasValue)
                {
                    throw new System.InvalidOperationException("Slot has already been set.");
                }
                idInstance = value;
            }
        }

        /// <summary>
        /// Gets if a session slot has been stored in <see cref="OrderDisk"/> instance property.
        /// </summary>
        public bool RebuildStore
        {
            // Test this before reading OrderDisk to avoid its exception.
            get { return idInstance.HasValue; }
        }

        /// <summary>
        /// Gets or sets the current request node from the client, This may not have data in it depending on the
        /// client/server architecture.
        /// </summary>
        public XmlFileTablePaneSite Node
        {
            get { return userDataAvailable; }
            // Only code in this assembly can assign the node. It stays null until assigned.
            internal set { userDataAvailable = value; }
        }
    }
}
