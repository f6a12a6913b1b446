using System;
using System.Collections.Generic;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Provides notification when the number of resources available has changed.
    /// </summary>
    /// <typeparam name="TResource">Resource type</typeparam>
    public interface IProvidesResourceAvailability<TResource>
    {
        /// <summary>
        /// Event for when the resource availability status changes.
        /// </summary>
        event EventHandler ResourceAvailabilityChanged;

        /// <summary>
        /// Gets the resource for which this object is availability was changed.
        /// </summary>
        IEnumerable<TResource> AvailableResources { get; }

        /// <summary>
        /// Gets the secondary resources.
        /// </summary>
        Dictionary<TResource, IProvidesResourceAvailability<TResource>> AvailableSecondaryResources { get; }
    }
}
