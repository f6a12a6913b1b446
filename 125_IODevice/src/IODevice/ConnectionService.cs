namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Represents a service for allocating <see cref="ResourceType"/>'s for a specific <see cref="TreeNodeDictionary"/>.
    /// </summary>
    public interface ConnectionService
    {
        /// <summary>
        /// Gets the supported classifications, in other words the kind of classifications that this service can create <see cref="ResourceType"/>'s for.
        /// </summary>
        Dictionary<Classification, Type> SupportedClassifications { get; }

        /// <summary>
        /// Creates a new <see cref="ResourceType"/>.
        /// </summary>
        /// <param name="deviceType">Device type to create.</param>
        /// <param name="host">Device driver's host <see cref="TreeNodeDictionary"/>.</param>
        /// <param name="indexOnHost">Device driver's index on that <see cref="TreeNodeDictionary"/>.</param>
        /// <returns>Returns a <see cref="ResourceType"/> of type <paramref name="deviceType"/>.</returns>
        ResourceType CreateDeviceDriver(Type deviceType, TreeNodeDictionary host, int indexOnHost);
    }
}
