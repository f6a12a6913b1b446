/*
 * Copies the console sample rate onto the local host's AudioSampleRate when the part is
 * constructed, and again each time the console status raises SampleRateChanged. An unset rate is
 * written as the default value of its underlying type.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib.Platform.Environment;

namespace ConsoleIO
{
	/// <summary>
	/// Publishes the console sample rate on the local host and keeps it up to date.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class LocalHostSampleRatePublisher : ServerBootstrapComponent
	{
		private readonly Host mLocalHost;

		private LocalHostSampleRatePublisher()
		{
			mLocalHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;
			// Subscribing before the first write means a change raised during construction still
			// reaches the host.
			ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
			RegisterSampleRate();
		}

		private void RegisterSampleRate()
		{
			mLocalHost.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.GetValueOrDefault();
		}

		private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			RegisterSampleRate();
		}
	}
}
