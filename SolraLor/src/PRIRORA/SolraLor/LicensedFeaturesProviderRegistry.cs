using System;
using PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Holds the program's licensed features provider. Until the program registers one, and in
    /// programs that register none, no feature is licensed.
    /// </summary>
    public sealed class LicensedFeaturesProviderRegistry
    {
        private volatile ILicensedFeaturesProvider m_provider;

        private LicensedFeaturesProviderRegistry()
        {
        }

        public static LicensedFeaturesProviderRegistry Instance { get; } = new LicensedFeaturesProviderRegistry();

        public bool IsProviderRegistered => m_provider != null;

        /// <summary>
        /// Raised when a provider is registered and whenever the registered provider reports a
        /// change of its licensed features.
        /// </summary>
        public event EventHandler LicensedFeaturesChanged;

        public bool IsFeatureLicensed(LicenceFeatures.LicensedFeature feature)
        {
            var provider = m_provider;
            return provider != null && provider.IsFeatureLicensed(feature);
        }

        /// <summary>
        /// Registers the program's provider; a later registration replaces an earlier one.
        /// </summary>
        public void RegisterProvider(ILicensedFeaturesProvider provider)
        {
            var previous = m_provider;
            if (previous != null)
            {
                previous.LicensedFeaturesChanged -= OnProviderLicensedFeaturesChanged;
            }

            m_provider = provider;
            if (provider != null)
            {
                provider.LicensedFeaturesChanged += OnProviderLicensedFeaturesChanged;
            }

            OnProviderLicensedFeaturesChanged(provider, EventArgs.Empty);
        }

        private void OnProviderLicensedFeaturesChanged(object sender, EventArgs e)
        {
            LicensedFeaturesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
