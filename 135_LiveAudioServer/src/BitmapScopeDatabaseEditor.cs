/*
 * Keeps a flag that is true while a recorder has a non-zero number, and raises
 * RequiresMaximumVtlsChanged when it flips. If the configuration has no recorder yet, attaching
 * waits for ConfiguredRecorder. After that, the recorder's number events drive the flag.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRequiresMaximumVirtualTieLines))]
	internal sealed class BitmapScopeDatabaseEditor : IRequiresMaximumVirtualTieLines
	{
		private bool requiresMaximumVtls;

		[ImportingConstructor]
		private BitmapScopeDatabaseEditor(DanteExpansionRecorderConfiguration recorderConfiguration)
		{
			var recorder = recorderConfiguration.Recorder;
			if (recorder != null)
			{
				AttachRecorder(recorder);
			}
			else
			{
				recorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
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
			// Seeds the flag from the current number, so a recorder attached late still starts in
			// the right state.
			RequiresMaximumVtls = recorder.RecorderNumber != 0;
		}

		public bool RequiresMaximumVtls
		{
			get { return requiresMaximumVtls; }
			private set
			{
				// Equal values return early, so handlers only hear real changes.
				if (requiresMaximumVtls == value)
				{
					return;
				}
				requiresMaximumVtls = value;
				OnRequiresMaximumVtlsChanged();
			}
		}

		public event EventHandler RequiresMaximumVtlsChanged;

		private void OnRequiresMaximumVtlsChanged()
		{
			var handler = RequiresMaximumVtlsChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
		{
			// The flag is set on the changing event but cleared only on the changed event. For
			// example, 0 to 3 sets it while changing, and 3 to 0 clears it once the number reads
			// 0.
			if (e.IntValue != 0)
			{
				RequiresMaximumVtls = true;
			}
		}

		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			if (((Recorder) sender).RecorderNumber == 0)
			{
				RequiresMaximumVtls = false;
			}
		}
	}
}
