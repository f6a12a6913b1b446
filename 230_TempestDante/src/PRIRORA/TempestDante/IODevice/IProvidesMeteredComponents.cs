using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Indicates that the class provides instances of <see cref="IMeterable"/> instances and has the ability to signal
    /// when that provision becomes available or unavailable. 
    /// </summary>
    public interface IProvidesMeteredComponents
    {
        /// <summary>
        /// May change over time; read it again after MeteredComponentsUpdated is raised.
        /// </summary>
        IEnumerable<IMeterable> MeteredComponents
        {
            get;
        }

        /// <summary>
        /// Raised after <see cref="MeteredComponents"/> has been updated.
        /// </summary>
        /// <seealso cref="PRIRORA.TempestDante.IODevice.Metering.MeteredChannels.RaiseMeteringCollectionChanged"/>
        event EventHandler MeteredComponentsUpdated;
    }
}
