/*
 * Keeps the local host's audio sample rate in step with the console sample-rate status. The
 * constructor subscribes to SampleRateChanged and then copies the current rate once, and each
 * later change event copies it again.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.ConsoleIO
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class AssemblyQueue : IServerBootstrapComponent
    {
        private readonly ConsoleSampleRateStatus _consoleSampleRateStatus;
        private readonly Host _host;

        [ImportingConstructor]
        private AssemblyQueue(IProvidesLocalHost localHostProvider, ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            this._consoleSampleRateStatus = consoleSampleRateStatus;
            this._host = localHostProvider.LocalHost;

            this._consoleSampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;
            // Events only report later changes, so the current rate is pushed once here.
            this.UpdateHostSampleRate();
        }

        private void UpdateHostSampleRate()
        {
            // A null status rate is written as SampleRate cast from 0.
            this._host.AudioSampleRate = (SampleRate)(this._consoleSampleRateStatus.SampleRate ?? 0);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            this.UpdateHostSampleRate();
        }
    }
}
