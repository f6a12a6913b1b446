/*
 * Supplies network adapter configuration for the audio server. When running on a console, or
 * pretending to with embedded network hardware, it takes the primary and secondary adapter configs
 * and subscribes to their availability changes. It raises SpecificationBecameReady whenever a
 * change leaves every present adapter available for use. Otherwise it holds no configs, reports
 * the specification as always ready and returns no adapter names. Dispose drops subscribers and
 * detaches from the adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.IO
{
    /// <summary>
    /// Audio server network adapter configuration provider
    /// </summary>
    public sealed class AudioServerNetworkAdapterConfigurationProvider : IProvidesNetworkAdapterConfiguration, IDisposable
    {
        #region Data members

        /// <summary>
        /// Null whenever no adapter specification applies, either off-console or after Dispose.
        /// Every public member treats null as "no specification".
        /// </summary>
        private PerNetworkResources<AdapterConfig> _adapterConfigsPerNetwork;

        private EventHandler
            _specificationBecameReady;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public AudioServerNetworkAdapterConfigurationProvider()
        {
            if (UsesConsoleNetworkAdapters)
            {
                _adapterConfigsPerNetwork = PerNetworkResources<AdapterConfig>.BuildFrom(
                    new[]
                    {
                        Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.OcpPrimary),
                        Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.OcpSecondary)
                    });

                // Entries with a null config are skipped when subscribing, so they never produce
                // availability events.
                _adapterConfigsPerNetwork.ForEach(SubscribeToAdapterAvailability);
            }
            else
            {
                _adapterConfigsPerNetwork = null;
            }
        }

        #endregion

        #region Properties

        private static bool UsesConsoleNetworkAdapters
            => PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole
               || (PRIRORA.UtilsLib.ProcessUtil.PretendOnAConsole && PRIRORA.UtilsLib.ProcessUtil.HasEmbeddedNetworkHardware);

        #endregion

        #region Methods

        #region Event handlers

        private void OnAdapterAvailabilityChanged(object sender, AdapterAvailabilityEventArgs e)
        {
            // Fires on every availability change that leaves all adapters ready, so subscribers
            // can receive the event more than once, and nothing is raised when a change makes an
            // adapter unavailable.
            if (SpecificationIsReady)
            {
                _specificationBecameReady?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #endregion

        #region IProvidesNetworkAdapterConfiguration methods

        /// <summary>
        /// Gets the current network configuration modes.
        /// </summary>
        /// <returns>The current network configuration modes.</returns>
        public IEnumerable<ConfigurationMode> GetConfigurationModes()
        {
            // This is an iterator, so these conditions are evaluated when the caller enumerates,
            // not when the method is called. On a console it yields ToSpecification and, in
            // development mode, StandardConfigFile. Off-console outside development mode, it
            // yields nothing.
            if (UsesConsoleNetworkAdapters)
            {
                yield return ConfigurationMode.ToSpecification;

                if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
                    yield return ConfigurationMode.StandardConfigFile;
            }
            else
            {
                if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
                {
                    yield return ConfigurationMode.StandardConfigFile;
                    yield return ConfigurationMode.CmmDefaults;
                }
            }
        }

        #endregion

        #region IAdapterSpecificationProvider

        /// <summary>
        /// Gets the specified network adapter names or null if no specification is available.
        /// </summary>
        /// <returns>The specified network adapter names</returns>
        public PerNetworkResources<string> GetSpecifiedNetworkAdapterNames()
        {
            // Names keep the same networks as the configs. A network whose config is null gets an
            // empty string rather than being left out.
            return _adapterConfigsPerNetwork == null
                ? null
                : PerNetworkResources<string>.BuildFrom(
                    _adapterConfigsPerNetwork.Select(GetAdapterName));
        }

        /// <summary>
        /// True if the adapter specification is ready, otherwise false.
        /// </summary>
        public bool SpecificationIsReady
            => _adapterConfigsPerNetwork == null || _adapterConfigsPerNetwork.All(IsAdapterReady);

        /// <summary>
        /// Event sent when the specification is ready.
        /// </summary>
        public event EventHandler SpecificationBecameReady
        {
            add
            {
                var original = _specificationBecameReady;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref _specificationBecameReady, result, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                var original = _specificationBecameReady;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref _specificationBecameReady, result, comparand);
                }
                while (original != comparand);
            }
        }

        /// <summary>
        /// Does nothing if no adapter specification is available, otherwise unsubscribes from event sending.
        /// </summary>
        public void Dispose()
        {
            // Subscribers are dropped first, so an availability change that arrives during
            // teardown raises nothing.
            _specificationBecameReady = null;

            if (_adapterConfigsPerNetwork == null)
                return;

            _adapterConfigsPerNetwork.ForEach(UnsubscribeFromAdapterAvailability);

            // After Dispose, SpecificationIsReady returns true and GetSpecifiedNetworkAdapterNames
            // returns null, and a second Dispose returns early.
            _adapterConfigsPerNetwork = null;
        }

        #endregion

        #region Implementation

        #region Event sending

        private void SubscribeToAdapterAvailability(
            KeyValuePair<NetworkId, AdapterConfig> networkAdapter)
        {
            var adapterConfig = networkAdapter.Value;

            if (adapterConfig != null)
                adapterConfig.AvailabilityChanged += OnAdapterAvailabilityChanged;
        }

        private void UnsubscribeFromAdapterAvailability(
            KeyValuePair<NetworkId, AdapterConfig> networkAdapter)
        {
            var adapterConfig = networkAdapter.Value;

            if (adapterConfig != null)
                adapterConfig.AvailabilityChanged -= OnAdapterAvailabilityChanged;
        }

        #endregion

        #region Private Methods

        /// <summary>Returns true if the specified adapter/network is ready for use.</summary>
        private static bool IsAdapterReady(KeyValuePair<NetworkId, AdapterConfig> networkAdapter)
        {
            var adapterConfig = networkAdapter.Value;

            return adapterConfig == null || adapterConfig.AvailableForUse;
        }

        /// <summary>Returns the name of the specified adapter/network if available, or empty string if it is not.</summary>
        private static string GetAdapterName(
            KeyValuePair<NetworkId, AdapterConfig> networkAdapter)
        {
            var adapterConfig = networkAdapter.Value;

            return adapterConfig == null ? string.Empty : adapterConfig.ConnectionName;
        }

        #endregion

        #endregion
    }
}
