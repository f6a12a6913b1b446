using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Connection Settings.
    /// </summary>
    public class ConnectionInfoMemento : FileSerializableObject<ConnectionInfoMemento>
    {
        /// <summary>
        /// Initializes a new instance of the ConnectionInfoMemento class.
        /// </summary>
        public ConnectionInfoMemento()
        {
        }

        /// <summary>
        /// Gets or sets the Connection Name.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the Connection Unique Identifier.
        /// </summary>
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the Connection Guid as a String.
        /// </summary>
        public string GuidStr { get; set; }

        /// <summary>
        /// Determine if two ConnectionInfoMementos are the same.
        /// </summary>
        /// <param name="obj">The connection info memento.</param>
        /// <returns>Returns true if these two objects are equal.</returns>
        public bool Equals(ConnectionInfoMemento obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Only UniqueIdentifier and GuidStr are compared; ConnectionName is ignored.
            // Object.GetHashCode is not overridden, so hash-based collections will not use this
            // equality.
            return string.Equals(obj.UniqueIdentifier, UniqueIdentifier)
                   && string.Equals(obj.GuidStr, GuidStr);
        }
    }
}
