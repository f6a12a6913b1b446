using System;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Registration point for <see cref="ISpecifiesEnvironmentConfiguration"/> providers, and singleton interface to the configuration instances they supply.
    /// </summary>
    public class EnvironmentConfigurationSpecifier : ISpecifiesEnvironmentConfiguration
    {
        /// <summary>
        /// Null until a provider registers; every flag then reads false.
        /// </summary>
        private ISpecifiesEnvironmentConfiguration registeredSpecifier;
        private EnvironmentConfigurationSpecifier() { }
        private static readonly Lazy<EnvironmentConfigurationSpecifier> instance
            = new Lazy<EnvironmentConfigurationSpecifier>(() => new EnvironmentConfigurationSpecifier());
        /// <summary>
        /// <see cref="EnvironmentConfigurationSpecifier"/> singleton instance.
        /// </summary>
        public static EnvironmentConfigurationSpecifier Instance => instance.Value;

        /// <summary>
        /// Registers an <see cref="ISpecifiesEnvironmentConfiguration"/> instance.
        /// </summary>
        /// <param name="specifier">A <see cref="ISpecifiesEnvironmentConfiguration"/> to register.</param>
        public void RegisterSpecifier([NotNull] ISpecifiesEnvironmentConfiguration specifier)
        {
            // Only one registration is expected; a second call trips the assertion before the
            // provider is replaced.
            PriroraAssert.Assert(registeredSpecifier == null, "Provider already set.");
            registeredSpecifier = specifier;
        }

        /// <summary>
        /// Flag indicating whether metering is enabled.
        /// </summary>
        public bool MeteringIsEnabled => registeredSpecifier != null && registeredSpecifier.MeteringIsEnabled;
        /// <summary>
        /// Flag indicating whether a controller capable of supporting very high channel counts is available.
        /// </summary>
        public bool HeavyweightController => registeredSpecifier != null && registeredSpecifier.HeavyweightController;
        /// <summary>
        /// Flag indicating whether a SDP discovery is enabled.
        /// </summary>
        public bool BrowseForSdps => registeredSpecifier != null && registeredSpecifier.BrowseForSdps;
    }
}
