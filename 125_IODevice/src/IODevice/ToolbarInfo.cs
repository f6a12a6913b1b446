namespace PRIRORA.IODevice
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines a device's addable state.
    /// </summary>
    public class ToolbarInfo
    {
        /// <summary>
        /// Gets the default state which defines that its parent device cannot be added to any parent device.
        /// </summary>
        /// <value>The default state which defines that its parent device cannot be added to any parent device.</value>
        public static readonly ToolbarInfo childHandler = new ToolbarInfo();

        private readonly ushort? hostId;

        /// <summary>
        /// Prevents a default instance of the <see cref="ToolbarInfo"/> class from being created.
        /// </summary>
        /// <param name="hostId">The host identifier.</param>
        private ToolbarInfo(ushort? hostId = null)
        {
            this.hostId = hostId;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has host identifier.
        /// </summary>
        /// <value><c>true</c> if this instance has host identifier; otherwise, <c>false</c>.</value>
        public bool SearchServer
        {
            get { return this.hostId.HasValue; }
        }

        /// <summary>
        /// Tries to get the host identifier.
        /// </summary>
        /// <param name="hostId">The host identifier.</param>
        public bool OrderDisk(out ushort hostId)
        {
            if (this.hostId.HasValue)
            {
                hostId = this.hostId.Value;
                return true;
            }
            // An out parameter must be assigned on every path; 0 here carries no meaning and the
            // return value decides.
            hostId = 0;
            return false;
        }

        /// <summary>
        /// Gets the device types.
        /// </summary>
        /// <value>The device types.</value>
        public virtual IEnumerable<string> DetachMenu
        {
            get { return Enumerable.Empty<string>(); }
        }
    }
}
