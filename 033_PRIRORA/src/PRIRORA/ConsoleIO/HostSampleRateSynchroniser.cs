/*
 * Keeps the local host's audio sample rate equal to the console's current sample rate. On
 * construction it subscribes to rate changes and copies the rate once, and each change event
 * copies it again.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.ConsoleIO
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostSampleRateSynchroniser : ServerBootstrapComponent
    {
        private readonly Host localHost;

        private HostSampleRateSynchroniser()
        {
            localHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;

            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;

            // Copying right away means the host holds the rate before any change event arrives.
            UpdateAudioSampleRate();
        }

        private void UpdateAudioSampleRate()
        {
            // When no rate is known, the host gets the default value of the rate's type.
            localHost.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.GetValueOrDefault();
        }

        private void OnSampleRateChanged(Object captionID, IODevice.SampleRateEventArgs firstAddress)
        {
            UpdateAudioSampleRate();
        }
    }
}
