/*
 * Keeps the local host's AudioSampleRate in step with the console sample rate, exported as a
 * server bootstrap component. The constructor takes the local host, subscribes to
 * SampleRateChanged and copies the current rate once.
 */
using PRIRORA.UtilsLib.Composition;

namespace ConsoleIO
{
    [System.ComponentModel.Composition.Export(typeof (IServerBootstrapComponent))]
    internal sealed class PathManager : ServerBootstrapComponent
    {
        private readonly PRIRORA.SolraLor.Domains.Host localHost;

        private PathManager()
        {
            this.localHost = (PRIRORA.UtilsLib.Singleton<PRIRORA.SolraLor.LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost);
            PRIRORA.ConsoleIO.ConsoleSampleRateStatus.Instance.SampleRateChanged += this.OnSampleRateChanged;
            // The initial copy sets the rate before any change event arrives.
            UpdateAudioSampleRate();
        }

        private void UpdateAudioSampleRate()
        {
            // A null rate is written as 0, the default of the nullable value.
            localHost.AudioSampleRate = PRIRORA.ConsoleIO.ConsoleSampleRateStatus.Instance.SampleRate.GetValueOrDefault();
        }

        private void OnSampleRateChanged(object sender, PRIRORA.IODevice.SampleRateEventArgs e)
        {
            UpdateAudioSampleRate();
        }
    }
}
