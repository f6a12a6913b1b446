/*
 * Bootstrap component, exported as IServerBootstrapComponent, that keeps the local host's audio
 * sample rate matched to the console's sample-rate status. It subscribes to change events first
 * and then copies the current rate once, since the event reports only later changes.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleIO {
	[Export(typeof(IServerBootstrapComponent))]
    internal sealed class XmlFileScope : ServerBootstrapComponent
    {
        private readonly PRIRORA.SolraLor.Domains.Host localHost;


        private XmlFileScope()
        {
            localHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;

            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
            UpdateAudioSampleRate();
        }
        
        private void UpdateAudioSampleRate()
        {
            // An unknown (null) rate is stored as 0.
            localHost.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate ?? 0;
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            UpdateAudioSampleRate();
        }
    }
}
