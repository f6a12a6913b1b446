/*
 * Tracks whether the Dante expansion recorder has a non-zero number and exposes that as
 * RequiresMaximumVtls, raising RequiresMaximumVtlsChanged on each real change. If no recorder is
 * configured at construction, attachment waits for the ConfiguredRecorder event. Once the recorder
 * is attached, its number's changing and changed events drive the flag.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
{
	/// <summary>
	/// Singleton which will determine the <see cref="RequiresMaximumVtls"/> property
	/// by tracking change state of <see cref="Recorder.RecorderNumber"/>
	/// </summary>
	[Export(typeof(IRequiresMaximumVirtualTieLines))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DialogScopeDirectoryManager : IRequiresMaximumVirtualTieLines
	{
		[ImportingConstructor]
		private DialogScopeDirectoryManager(DanteExpansionRecorderConfiguration danteExpansionRecorderConfiguration)
		{
			Recorder recorder = danteExpansionRecorderConfiguration.Recorder;
			if (recorder == null)
			{
				danteExpansionRecorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
			}
			else
			{
				AttachRecorder(recorder);
			}
		}

		private void OnConfiguredRecorder(object sender, RecorderEventArgs e)
		{
			AttachRecorder(e.Recorder);
		}

		private void AttachRecorder(Recorder recorder)
		{
			recorder.RecorderNumberChanging += OnRecorderNumberChanging;
			recorder.RecorderNumberChanged += OnRecorderNumberChanged;

			// The flag is seeded from the current number, so a recorder that already has a number
			// starts true.
			RequiresMaximumVtls = recorder.RecorderNumber != 0;
		}

		/// <inheritdoc/>
		public bool RequiresMaximumVtls
		{
			get { return _requiresMaximumVtls; }
			private set
			{
				// Equal values return early, so repeated sets raise no event.
				if (_requiresMaximumVtls == value)
					return;

				_requiresMaximumVtls = value;
				OnRequiresMaximumVtlsChanged();
			}
		}

		/// <inheritdoc/>
		public event EventHandler RequiresMaximumVtlsChanged;

		private void OnRequiresMaximumVtlsChanged()
		{
			EventHandler eventHandler = RequiresMaximumVtlsChanged;
			eventHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// True is set before a non-zero number takes effect, and false only after the number has
		/// become zero, so moving from 3 to 5 leaves it true throughout.
		/// </summary>
		private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
		{
			if (e.IntValue != 0)
				RequiresMaximumVtls = true;
		}

		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			if (((Recorder) sender).RecorderNumber == 0)
				RequiresMaximumVtls = false;
		}

		// Fields
		private bool _requiresMaximumVtls;
	}
}
