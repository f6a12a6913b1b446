namespace PRIRORA.IODevice
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a <see cref="Factory"/> of <see cref="StreamResolver"/>.
    /// </summary>
    public interface FileSet
    {
        /// <summary>
        /// Gets an enumeration of <see cref="StreamResolver"/> created by the <see cref="Factory"/>. 
        /// </summary>
        IEnumerable<StreamResolver> DataBusses { get; }
    }
}
