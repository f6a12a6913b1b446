/*
 * Holds small helpers that link console state to shared host objects. WindowStream is exported as
 * a server bootstrap component. It caches the local host, subscribes to sample-rate changes and
 * copies the current rate into the host at once. AspectFactory indexes a host's console sub-hosts
 * by id and returns an existing sub-host or builds a new labelled one. IconHelper passes MIDI
 * controller lookups on to the audio engine.
 */
namespace ConsoleIO
{
	using PRIRORA.AudioEngineLib;
	using PRIRORA.ConsoleIO;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.IODevice;
	using PRIRORA.TalbeVik.IO;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Platform.Composition;

	/// <summary>
	/// This ServerBootstrapComponent updates the local host config with device specific data.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class WindowStream : ServerBootstrapComponent
	{
		private readonly Host localHost;

		private WindowStream()
		{
			localHost = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;
			ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;

			// This first copy sets the host's rate before any change event has fired.
			UpdateSampleRate();
		}

		private void UpdateSampleRate()
		{
			// A sample rate with no value is written as its default value.
			localHost.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.GetValueOrDefault();
		}

		private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			UpdateSampleRate();
		}
	}

	/// <summary>
	/// A helper class to update LocalHost object with its associated SubHost objects.
	/// </summary>
	internal sealed class AspectFactory : DisposableObject
	{
		private Host host;
		private Dictionary<SubHostID, SubHost> subHostsById;

		public AspectFactory(Host component)
		{
			host = component;
			subHostsById = SubHostIdLookupExtensions.BuildMapOfConsoleSubHostsToIds(host);
		}

		public SubHost IncreaseClientAndSaveStream(SubHostID subHostId)
		{
			// CreateSubHost does not add to subHostsById, so repeated calls for an unknown id each
			// build a new SubHost.
			return FindSubHost(subHostId) ?? CreateSubHost(subHostId);
		}

		private SubHost FindSubHost(SubHostID subHostId)
		{
			return subHostsById.TryGetValueOrDefault(subHostId, null);
		}

		private SubHost CreateSubHost(SubHostID subHostId)
		{
			ILabelsSubHost labeller = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(subHostId);

			// Falls back to the id's default title when no labeller is registered for it.
			string label = labeller != null ? labeller.Title : subHostId.GetDefaultTitle();
			return new SubHost(host, (ushort)subHostId, label)
				{
					Layers = subHostId.GetLayers()
				};
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// Only the references are dropped; the host and its sub-hosts are not disposed
					// here.
					host = null;
					subHostsById = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}

	/// <summary>
	/// Provides MIDI controllers from the audio engine.
	/// </summary>
	internal sealed class IconHelper : IHasMidiControllers
	{
		MidiController IHasMidiControllers.GetMidiController(int index)
		{
			return AudioEngine.Instance.GetMidiController(index);
		}
	}
}
