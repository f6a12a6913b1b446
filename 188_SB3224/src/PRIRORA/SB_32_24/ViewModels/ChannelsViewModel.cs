/*
 * Holds the device's analogue input and output channel view models together with three device-wide
 * LED controls, and tracks which input and which output channel is selected. The constructor
 * registers the LED controls first, then builds both numbered channel lists and adds them as
 * children. The selection properties raise change notification only when the reference actually
 * changes, and SetSelectedChannel clears them.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
	using System.Collections.ObjectModel;
	using System.Linq;
	using TempestDante.IODevice.ViewModels;
	using UIFramework.Assigner;
	using UIFramework.Assigner.Annotations;

	public class ChannelsViewModel : ContainerViewModel, IChannelsVm, IHasChannelAttentions, IHasChannelSignalLevels
	{
		private IChannelVm selectedInputChannel;

		private IChannelVm selectedOutputChannel;

		public ChannelsViewModel(int analogueInputCount = 0, int analogueOutputCount = 0)
		{
			this.AddChildren(
				this.AnySignalClipped = new LedAssignerControlViewModel(),
				this.ClearAllChannelAttentions = new LedSwitchAssignerControlViewModel(),
				this.AnyAttentionEngaged = new LedAssignerControlViewModel());

			// Channel numbers start at 1, so an analogueInputCount of 3 yields inputs 1, 2 and 3;
			// a count of zero leaves the list empty.
			ObservableCollection<IChannelVm> inputs = new ObservableCollection<IChannelVm>(
				Enumerable.Range(1, analogueInputCount)
				.Select(channelNumber => new AnalogueInputChannelViewModel { ChannelNumber = channelNumber }));
			this.Inputs = new ReadOnlyObservableCollection<IChannelVm>(inputs);

			ObservableCollection<IChannelVm> outputs = new ObservableCollection<IChannelVm>(
				Enumerable.Range(1, analogueOutputCount)
				.Select(channelNumber => new AnalogueOutputChannelViewModel { ChannelNumber = channelNumber }));
			this.Outputs = new ReadOnlyObservableCollection<IChannelVm>(outputs);

			// These casts succeed because each list holds only the concrete type created above.
			this.AddChildren(inputs.Cast<AnalogueInputChannelViewModel>());
			this.AddChildren(outputs.Cast<AnalogueOutputChannelViewModel>());
		}

		[AssignableControl("AnySignalClipped", "SB_32_24.DeviceA.AnySignalClipped")]
		public LedAssignerControlViewModel AnySignalClipped { get; private set; }

		[AssignableControl("AttentionClearAll", "SB_32_24.DeviceA.AttentionClearAll")]
		public LedSwitchAssignerControlViewModel ClearAllChannelAttentions { get; private set; }

		[AssignableControl("AnyAttentionEngaged", "SB_32_24.DeviceA.AnyAttentionEngaged")]
		public LedAssignerControlViewModel AnyAttentionEngaged { get; private set; }

		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelVm> Inputs { get; private set; }

		[AssignableComponent("Outputs")]
		public ReadOnlyObservableCollection<IChannelVm> Outputs { get; private set; }

		public IChannelVm SelectedInputChannel
		{
			get
			{
				return this.selectedInputChannel;
			}

			set
			{
				// This is a reference comparison; setting the same channel again, or null when it
				// is already null, returns without notifying.
				if (value == this.selectedInputChannel)
				{
					return;
				}

				this.selectedInputChannel = value;
				this.OnPropertyChanged(nameof(this.SelectedInputChannel));
			}
		}

		public IChannelVm SelectedOutputChannel
		{
			get
			{
				return this.selectedOutputChannel;
			}

			set
			{
				if (value == this.selectedOutputChannel)
				{
					return;
				}

				this.selectedOutputChannel = value;
				this.OnPropertyChanged(nameof(this.SelectedOutputChannel));
			}
		}

		/// <summary>
		/// Clears the input selection only when both isInput and reset are true; the output
		/// selection is cleared whenever isOutput is true, regardless of reset.
		/// </summary>
		public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
		{
			if (isInput && reset)
			{
				this.SelectedInputChannel = null;
			}

			if (isOutput)
			{
				this.SelectedOutputChannel = null;
			}
		}
	}
}
