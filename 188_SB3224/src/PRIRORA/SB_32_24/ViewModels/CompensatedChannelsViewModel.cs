/*
 * A container for a device's input channels. The constructor creates a given number of compensated
 * analogue input channels, numbered from 1, and exposes them through a read-only observable
 * collection. It also registers each channel as a child, alongside two aggregate LED controls.
 * Outputs and ClearAllChannelAttentions always return null. The selected input and output channels
 * raise PropertyChanged only when the reference actually changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.ViewModels
{
	/// <inheritdoc />
	public class CompensatedChannelsViewModel
		: ContainerViewModel
		, IChannelsVm
	{
		/// <inheritdoc cref="IHasChannelSignalLevels.AnySignalClipped"/>
		[AssignableControl("AnySignalClipped", "SB_32_24.DeviceB.AnySignalClipped")]
		public LedAssignerControlViewModel AnySignalClipped
		{
			get { return anySignalClipped; }
			private set { anySignalClipped = value; }
		}
		private LedAssignerControlViewModel anySignalClipped;

		/// <inheritdoc />
		[AssignableControl("AnyAttentionEngaged", "SB_32_24.DeviceB.AnyAttentionEngaged")]
		public LedAssignerControlViewModel AnyAttentionEngaged
		{
			get { return anyAttentionEngaged; }
			private set { anyAttentionEngaged = value; }
		}
		private LedAssignerControlViewModel anyAttentionEngaged;

		/// <inheritdoc cref="IChannelsVm.Inputs"/>
		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelVm> Inputs
		{
			get { return inputs; }
			private set { inputs = value; }
		}
		private ReadOnlyObservableCollection<IChannelVm> inputs;

		/// <inheritdoc />
		public ReadOnlyObservableCollection<IChannelVm> Outputs
		{
			get { return null; }
		}

		/// <inheritdoc />
		public LedSwitchAssignerControlViewModel ClearAllChannelAttentions
		{
			get { return null; }
		}

		/// <inheritdoc />
		public IChannelVm SelectedInputChannel
		{
			get { return selectedInputChannel; }
			set
			{
				// This is a reference comparison. Setting the same channel again raises no
				// notification.
				if (value == selectedInputChannel) return;
				selectedInputChannel = value;
				OnPropertyChanged("SelectedInputChannel");
			}
		}
		private IChannelVm selectedInputChannel;

		/// <inheritdoc />
		public IChannelVm SelectedOutputChannel
		{
			get { return selectedOutputChannel; }
			set
			{
                if (value == selectedOutputChannel) return;
				selectedOutputChannel = value;
				OnPropertyChanged("SelectedOutputChannel");
			}
		}
		private IChannelVm selectedOutputChannel;

		/// <inheritdoc />
		public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
		{
			// The input selection is cleared only when both isInput and reset are true, while the
			// output selection is cleared whenever isOutput is true, whatever reset is. For
			// example, (true, false, false) changes nothing, and (false, true, false) clears only
			// the output.
			if (isInput && reset)
				SelectedInputChannel = null;
			if (isOutput)
				SelectedOutputChannel = null;
		}

		/// <summary>
		/// Constructs an instance of <see cref="CompensatedChannelsViewModel"/>
		/// </summary>
		/// <param name="analogueInputCount">The number of analogue input channels available in this instance.</param>
		public CompensatedChannelsViewModel(int analogueInputCount = 0)
		{
			AddChildren(AnySignalClipped = new LedAssignerControlViewModel(),
						AnyAttentionEngaged = new LedAssignerControlViewModel());

			// Range(1, n) yields 1..n. For example, 3 gives channels 1, 2 and 3, and the default
			// of 0 gives no channels.
			var inputChannels = Enumerable.Range(1, analogueInputCount)
									  .Select(channelNumber => new CompensatedAnalogueInputChannelViewModel { ChannelNumber = channelNumber })
									  .ToArray();

			// The ObservableCollection is held only by this local variable, so consumers can read
			// Inputs but cannot add or remove channels.
			var inputsArray = new ObservableCollection<IChannelVm>(inputChannels);
			Inputs = new ReadOnlyObservableCollection<IChannelVm>(inputsArray);
			
			// Every element was created as CompensatedAnalogueInputChannelViewModel, so casting
			// back to the concrete type succeeds.
			AddChildren(inputsArray.Cast<CompensatedAnalogueInputChannelViewModel>());
		}
	}
}
