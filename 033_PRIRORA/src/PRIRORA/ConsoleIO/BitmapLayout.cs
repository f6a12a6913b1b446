/*
 * Keeps the local host's audio sample rate in step with the console sample rate status, copying it
 * once at MEF construction and again on each change event.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.ConsoleIO
{
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class BitmapLayout : IServerBootstrapComponent
  {
    private readonly ConsoleSampleRateStatus sampleRateStatus;

    private readonly Host localHost;

    [ImportingConstructor]
    private BitmapLayout(IProvidesLocalHost localHostProvider, ConsoleSampleRateStatus sampleRateStatus)
    {
      this.sampleRateStatus = sampleRateStatus;
      localHost = localHostProvider.LocalHost;
      // Subscribing before the first copy means no change can slip between the two steps.
      this.sampleRateStatus.SampleRateChanged += OnSampleRateChanged;
      UpdateLocalHostSampleRate();
    }

    private void UpdateLocalHostSampleRate()
    {
      // An unknown rate is stored as 0.
      localHost.AudioSampleRate = sampleRateStatus.SampleRate ?? 0;
    }

    private void OnSampleRateChanged(object sender, SampleRateEventArgs e) { UpdateLocalHostSampleRate(); }
  }
}
