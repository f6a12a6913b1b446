namespace PRIRORA.IODevice
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The time synchronisation master class.
    /// </summary>
    public class ResourceTree
    {
        private readonly ushort? priority;

        /// <summary>
        /// The constructor is private and a null priority means "not a time master". Within the
        /// shown code, NotTimeMaster is the only instance.
        /// </summary>
        private ResourceTree(ushort? priority = null)
        {
            this.priority = priority;
        }

        /// <summary>
        /// The value that is not a time master.
        /// </summary>
        public static readonly ResourceTree NotTimeMaster = new ResourceTree();

        /// <summary>
        /// Gets a value indicating whether is time master.
        /// </summary>
        public bool IsTimeMaster
        {
            // Mastership is defined purely by the presence of a priority, so a priority of 0 still
            // counts as a master.
            get { return this.priority != null; }
        }

        /// <summary>
        /// The try get priority.
        /// </summary>
        /// <param name="priority">
        /// The priority.
        /// </param>
        /// <returns>
        /// The try get priority.
        /// </returns>
        public bool TryGetPriority(out ushort priority)
        {
            if (this.priority != null)
            {
                priority = this.priority.Value;
                return true;
            }

            // The out value is 0 when there is no master, which cannot be told apart from a real
            // priority of 0 without checking the return value.
            priority = 0;
            return false;
        }

        /// <summary>
        /// Gets the synchronized devices.
        /// </summary>
        /// <value>The synchronized devices.</value>
        public virtual IEnumerable<string> SynchronizedDevices
        {
            get
            {
                // By default this is an empty sequence, never null. Subclasses may override it.
                return Enumerable.Empty<string>();
            }
        }
    }
}
