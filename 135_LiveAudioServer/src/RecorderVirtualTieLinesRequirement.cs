/*
 * Works out whether the Live Dante Expansion needs its maximum number of VTLs, based on whether
 * the recorder has a channel block (an id other than 0). If no recorder exists when this is
 * constructed, it waits for the recorder configured event and then attaches. The flag is raised on
 * ChannelBlockIdChanging, before the change to a non-zero block takes effect. It is cleared on
 * ChannelBlockIdChanged, only once the id is 0. So a switch from block 3 to block 5 keeps the flag
 * true throughout.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// Specifies whether the maximum number of LDE virtual tie lines is required because the recorder uses a channel block.
	/// </summary>
	[Export(typeof(IRequiresMaximumVirtualTieLines))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RecorderVirtualTieLinesRequirement : IRequiresMaximumVirtualTieLines
	{
		private bool _requiresMaximumVtls;

		[ImportingConstructor]
		private RecorderVirtualTieLinesRequirement(PaneProviderActivityQueue danteExpansionMadiController)
		{
			var danteExpansionRecorder = danteExpansionMadiController.DanteExpansionRecorderConfiguration.Recorder;
			if (danteExpansionRecorder != null)
				this.AttachRecorder(danteExpansionRecorder);
			else
				danteExpansionMadiController.DanteExpansionRecorderConfiguration.ConfiguredDanteExpansionRecorder += this.OnConfiguredDanteExpansionRecorder;
		}

		private void OnConfiguredDanteExpansionRecorder(object sender, RecorderEventArgs e)
		{
			this.AttachRecorder(e.Recorder);
		}

		private void AttachRecorder(Recorder danteExpansionRecorder)
		{
			PriroraAssert.Assert(danteExpansionRecorder != null, "danteExpansionRecorder is null.");
			danteExpansionRecorder.ChannelBlockIdChanging += this.OnChannelBlockIdChanging;
			danteExpansionRecorder.ChannelBlockIdChanged += this.OnChannelBlockIdChanged;
			// Sets the flag from the recorder's block at attach time, which covers a block that
			// was assigned before the subscriptions began.
			this.RequiresMaximumVtls = danteExpansionRecorder.ChannelBlockId != NoChannelBlockId;
		}

		public bool RequiresMaximumVtls
		{
			get
			{
				return this._requiresMaximumVtls;
			}
			private set
			{
				// RequiresMaximumVtlsChanged is raised only when the value actually flips.
				if (this._requiresMaximumVtls == value)
					return;
				this._requiresMaximumVtls = value;
				this.RequiresMaximumVtlsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler RequiresMaximumVtlsChanged;

		private void OnChannelBlockIdChanging(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
		{
			// A change to 0 is ignored here; clearing waits for the Changed event.
			if (e.IntValue == NoChannelBlockId)
				return;

			this.RequiresMaximumVtls = true;
		}

		private void OnChannelBlockIdChanged(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
		{
			// The cast throws if the event comes from a sender that is not a Recorder.
			var recorder = (Recorder)sender;
			if (recorder.ChannelBlockId != NoChannelBlockId)
				return;

			this.RequiresMaximumVtls = false;
		}

		private const uint NoChannelBlockId = 0;
	}

}
