using System.Collections.Generic;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Provides the parameter controllers and monitors of a routing point, one set per slave
    /// (formatted slave index), e.g. for a DSP destination's I/O parameters.
    /// </summary>
    public interface IProvidesParameterControl
    {
        /// <summary>
        /// Applies the parameter family to the controllers of a slave.
        /// </summary>
        void UpdateParameterFamily(int slaveIndex, Families family);

        /// <summary>
        /// The controllers and monitors of a slave, or null when there is no slave at the index.
        /// </summary>
        IEnumerable<IMapsToParameter> GetControllersAndMonitors(int slaveIndex);

        /// <summary>
        /// The controllers and monitors of every slave, by slave index.
        /// </summary>
        Dictionary<int, IEnumerable<IMapsToParameter>> AllControllersAndMonitors { get; }
    }
}
