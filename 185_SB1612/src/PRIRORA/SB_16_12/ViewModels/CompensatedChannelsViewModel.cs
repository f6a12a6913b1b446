/*
 * Holds the analogue input channels of a compensated device, along with two summary LEDs for any
 * clipped signal and any engaged attention. The constructor creates inputs numbered 1 to
 * analogueInputCount, exposes them read-only through Inputs and registers them as children.
 * Selected input and output channels raise PropertyChanged only when the new reference differs
 * from the current one. SetSelectedChannel clears these selections, and each selection has its own
 * condition.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
	public class CompensatedChannelsViewModel : ContainerViewModel, IChannelsVm, IHasChannelSignalLevels, IHasChannelAttentions
	{
		[AssignableControl("AnySignalClipped", "SB_16_12.DeviceB.AnySignalClipped")]
		public LedAssignerControlViewModel AnySignalClipped { get; private set; }

		[AssignableControl("AnyAttentionEngaged", "SB_16_12.DeviceB.AnyAttentionEngaged")]
		public LedAssignerControlViewModel AnyAttentionEngaged { get; private set; }

		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelVm> Inputs { get; private set; }

		public ReadOnlyObservableCollection<IChannelVm> Outputs => null;

		/// <summary>
		/// The comparison is by reference through the interface, so assigning the same channel
		/// again raises no notification.
		/// </summary>
		public IChannelVm SelectedInputChannel { get => this.selectedInputChannel; set { if (value == this.selectedInputChannel) { return; } this.selectedInputChannel = value; this.OnPropertyChanged(nameof(SelectedInputChannel)); } }
		public IChannelVm SelectedOutputChannel { get => this.selectedOutputChannel; set { if (value == this.selectedOutputChannel) { return; } this.selectedOutputChannel = value; this.OnPropertyChanged(nameof(SelectedOutputChannel)); } }

		private IChannelVm selectedInputChannel;
		private IChannelVm selectedOutputChannel;

		public LedSwitchAssignerControlViewModel ClearAllChannelAttentions => default;

		/// <summary>
		/// The summary LEDs are registered before the input channels. A count of 0 gives no inputs,
		/// and a negative count makes Enumerable.Range throw.
		/// </summary>
		public CompensatedChannelsViewModel(int analogueInputCount = 0)
		{
			AddChildren(AnySignalClipped = new LedAssignerControlViewModel(), AnyAttentionEngaged = new LedAssignerControlViewModel());
			var inputCollection = new ObservableCollection<IChannelVm>(Enumerable.Range(1, analogueInputCount)
																				 .Select(x => new CompensatedAnalogueInputChannelViewModel { ChannelNumber = x }));
			this.Inputs = new ReadOnlyObservableCollection<IChannelVm>(inputCollection);
			// Every item was created as CompensatedAnalogueInputChannelViewModel, so this cast
			// cannot fail for items added here.
			AddChildren(inputCollection.Cast<CompensatedAnalogueInputChannelViewModel>());
		}

		/// <summary>
		/// The input selection is cleared only when isInput and reset are both true. The output
		/// selection is cleared whenever isOutput is true, whatever reset is. For example, (true,
		/// true, false) clears only the output.
		/// </summary>
		public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
		{
			if (isInput && reset)
			{
				SelectedInputChannel = null;
			}

			if (isOutput)
			{
				SelectedOutputChannel = null;
			}
		}
	}
}
