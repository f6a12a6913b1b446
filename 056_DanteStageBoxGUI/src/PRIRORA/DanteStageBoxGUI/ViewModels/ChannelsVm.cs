/*
 * Builds the channel list for a stage box that has both inputs and outputs. The constructor first
 * creates three LED controls and registers them as children. It then builds numbered input and
 * output channel view models and registers each one as a child. One input selection and one output
 * selection are tracked separately, and each raises a change notification only when its value
 * actually changes. SetSelectedChannel can only clear these selections, never set them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	public class ChannelsVm : ContainerViewModel,
		IChannelsVm,
		IHasChannelAttentions,
		IHasChannelSignalLevels
	{
		private IChannelVm _selectedInputChannel;
		private IChannelVm _selectedOutputChannel;

		private ReadOnlyObservableCollection<IChannelVm> _inputs;
		private ReadOnlyObservableCollection<IChannelVm> _outputs;

		private LedAssignerControlViewModel _anySignalClipped;
		private LedSwitchAssignerControlViewModel _clearAllChannelAttentions;
		private LedAssignerControlViewModel _anyAttentionEngaged;

		/// <summary>
		/// Both counts default to 0, which gives empty Inputs and Outputs. A negative count makes
		/// Enumerable.Range throw ArgumentOutOfRangeException.
		/// </summary>
		public ChannelsVm(int inputCount = 0, int outputCount = 0)
		{
			AddChildren(
				AnySignalClipped = new LedAssignerControlViewModel(),
				ClearAllChannelAttentions = new LedSwitchAssignerControlViewModel(),
				AnyAttentionEngaged = new LedAssignerControlViewModel()
			);

			// Channel numbers start at 1, so inputCount 3 produces channels 1, 2 and 3. The
			// read-only wrapper stops callers from adding or removing channels after construction.
			Inputs = new ReadOnlyObservableCollection<IChannelVm>(
				new ObservableCollection<IChannelVm>(
					Enumerable.Range(1, inputCount)
						.Select(
							n => new InputChannelVm
							{
								ChannelNumber = n
							}
						).ToArray()
				)
			);

			Outputs = new ReadOnlyObservableCollection<IChannelVm>(
				new ObservableCollection<IChannelVm>(
					Enumerable.Range(1, outputCount)
						.Select(
							n => new OutputChannelVm
							{
								ChannelNumber = n
							}
						).ToArray()
				)
			);

			// Cast throws InvalidCastException for any channel that is not a ViewModel. The
			// channels are registered after the LED controls.
			AddChildren(Inputs.Cast<ViewModel>());
			AddChildren(Outputs.Cast<ViewModel>());
		}

		[AssignableStageBoxDeviceControl("AnySignalClipped")]
		public LedAssignerControlViewModel AnySignalClipped
		{
			get => _anySignalClipped;
			private set => _anySignalClipped = value;
		}

		[AssignableStageBoxDeviceControl("ClearAllAttentions", "AttentionClearAll")]
		public LedSwitchAssignerControlViewModel ClearAllChannelAttentions
		{
			get => _clearAllChannelAttentions;
			private set => _clearAllChannelAttentions = value;
		}

		[AssignableStageBoxDeviceControl("AnyAttentionEngaged")]
		public LedAssignerControlViewModel AnyAttentionEngaged
		{
			get => _anyAttentionEngaged;
			private set => _anyAttentionEngaged = value;
		}

		public IChannelVm SelectedInputChannel
		{
			get => _selectedInputChannel;
			set
			{
				// IChannelVm is an interface, so == compares references. Setting the same channel
				// again, or null when it is already null, raises no notification.
				if (_selectedInputChannel == value) return;
				_selectedInputChannel = value;
				OnPropertyChanged(nameof(SelectedInputChannel));
			}
		}

		public IChannelVm SelectedOutputChannel
		{
			get => _selectedOutputChannel;
			set
			{
				if (_selectedOutputChannel == value) return;
				_selectedOutputChannel = value;
				OnPropertyChanged(nameof(SelectedOutputChannel));
			}
		}

		/// <summary>
		/// When reset is false nothing changes. When reset is true, each flag clears its matching
		/// selection, so both flags true clears both.
		/// </summary>
		public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
		{
			if (isInput && reset)
			{
				SelectedInputChannel = null;
			}

			if (isOutput && reset)
			{
				SelectedOutputChannel = null;
			}
		}

		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelVm> Inputs
		{
			get => _inputs;
			private set => _inputs = value;
		}

		[AssignableComponent("Outputs")]
		public ReadOnlyObservableCollection<IChannelVm> Outputs
		{
			get => _outputs;
			private set => _outputs = value;
		}
	}
}
