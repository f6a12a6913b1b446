namespace PRIRORA.TempestDante.NetworkConfig
{
    using System.Collections.Generic;

    /// <summary>
    /// When used in the context of an ordered set, defines priority of a NIC configuration type in an configurator.
    /// </summary>
    public enum ConfigurationMode
    {
        /// <summary>
        /// None is the default value of the enum, not a configuration source.
        /// </summary>
        None = 0, //!< Default value.
        CmmDefaults = 1,  //!< Use default CMM (Dante Controller) configuration.
        StandardConfigFile = 2,  //!< Use configuration file (see Network.StdConfigFile.GetConfigFilename() for name).
        /// <summary>
        /// Numeric values are fixed; the priority of a mode comes from its position in
        /// ConfigurationModesInPriorityOrder, not from these numbers.
        /// </summary>
        ToSpecification = 3  //!< Receive configuration from ToSpecification().
    }

    /// <summary>
    /// Interface to define classes which define a means of receiving a NIC configuration.
    /// </summary>
    public interface IProvidesNicsSpecification
    {
        /// <summary>
        /// All the configuration types which we can adapt to.
        /// </summary>
        IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder { get; }

        /// <summary>
        /// Indicates whether a NICs specification is avaiable.
        /// </summary>
        /// <param name="isReady">Outputs current readiness state.</param>
        /// <returns>Specification object if available or NULL if not ready or not available.</returns>
        NicsSpecification GetSpecification(out bool isReady);

        /// <summary>
        /// Fires a notification event when NICs specification is available.
        /// </summary>
        event System.EventHandler SpecificationBecameReady;
    }
}
