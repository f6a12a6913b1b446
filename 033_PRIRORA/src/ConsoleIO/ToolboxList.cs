/*
 * Bootstrap component that keeps the local host's audio sample rate in step with the console's
 * sample-rate status. The constructor subscribes to SampleRateChanged and then applies the current
 * rate once. This sets the host even if no change event ever fires.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleIO
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ToolboxList : IServerBootstrapComponent
    {
        readonly ConsoleSampleRateStatus sampleRateStatus;
        readonly Host localHost;

        [ImportingConstructor]
        ToolboxList(IProvidesLocalHost localHostProvider, ConsoleSampleRateStatus sampleRateStatus)
        {
            this.sampleRateStatus = sampleRateStatus;
            this.localHost = localHostProvider.LocalHost;
            this.sampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;
            this.UpdateLocalHostSampleRate();
        }

        void UpdateLocalHostSampleRate()
        {
            // A missing rate falls back to the default value of its type.
            this.localHost.AudioSampleRate = this.sampleRateStatus.SampleRate.GetValueOrDefault();
        }

        void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            this.UpdateLocalHostSampleRate();
        }
    }
}
