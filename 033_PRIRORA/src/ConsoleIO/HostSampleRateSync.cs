/*
 * Makes the local host's audio sample rate follow the console's sample rate. The component is
 * exported through MEF as a server bootstrap component. On construction it takes the local host
 * from the host provider manager, subscribes to the console status's SampleRateChanged event and
 * then copies the current rate once. Each later change event repeats that copy, so the host is
 * updated both at start-up and on every change.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleIO
{
    /// <summary>
    /// Keeps the local host's audio sample rate in step with the console's sample rate.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostSampleRateSync : ServerBootstrapComponent
    {
        #region Private members

        private readonly Host localHost;

        #endregion Private members

        #region Constructor and initialisation

        private HostSampleRateSync()
        {
            localHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;

            // Subscribing before the first copy means a change raised after this point is still
            // applied.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;

            UpdateHostSampleRate();
        }

        #endregion Constructor and initialisation

        #region Private methods

        private void UpdateHostSampleRate()
        {
            // A console rate of null, meaning none is known yet, sets the host to 48 kHz instead.
            localHost.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate ?? SampleRate.Sr48Khz;
        }

        #endregion Private methods

        #region Event handlers

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            UpdateHostSampleRate();
        }

        #endregion Event handlers
    }
}
