/*
 * Builds an input-only channel list for the compensated stage box. It follows the same pattern as
 * ChannelsVm, but creates CompensatedInputChannelVm items. ClearAllChannelAttentions and Outputs
 * are fixed at null, and the two LED controls are tagged AssignableDeviceControl. Selection
 * properties notify only on change.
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
	public class CompensatedChannelsVm : ContainerViewModel,
		IChannelsVm,
		IHasChannelAttentions,
		IHasChannelSignalLevels 
	{
		private LedAssignerControlViewModel _anySignalClipped;
		private LedAssignerControlViewModel _anyAttentionEngaged;
		private ReadOnlyObservableCollection<IChannelVm> _inputs;
		private IChannelVm _selectedInputChannel;
		private IChannelVm _selectedOutputChannel;

		/// <summary>
		/// Channels are numbered from 1 to inputCount, and a negative count makes Enumerable.Range
		/// throw. Only the two LED controls and the inputs become children.
		/// </summary>
		public CompensatedChannelsVm(int inputCount)
		{
			AddChildren(
				AnySignalClipped = new LedAssignerControlViewModel(),
				AnyAttentionEngaged = new LedAssignerControlViewModel()
			);

			Inputs = new ReadOnlyObservableCollection<IChannelVm>(
				new ObservableCollection<IChannelVm>(
					Enumerable.Range(1, inputCount)
						.Select(
							n => new CompensatedInputChannelVm
							{
								ChannelNumber = n
							}
						).ToArray()
				)
			);

			AddChildren(Inputs.Cast<ViewModel>());
		}

		public IChannelVm SelectedInputChannel
		{
			get => _selectedInputChannel;
			set
			{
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

		[AssignableDeviceControl("AnySignalClipped")]
		public LedAssignerControlViewModel AnySignalClipped
		{
			get => _anySignalClipped;
			private set => _anySignalClipped = value;
		}

		/// <summary>
		/// Always null, so code that reads it through IChannelsVm gets no control here and must
		/// handle null.
		/// </summary>
		public LedSwitchAssignerControlViewModel ClearAllChannelAttentions => null;

		[AssignableDeviceControl("AnyAttentionEngaged")]
		public LedAssignerControlViewModel AnyAttentionEngaged
		{
			get => _anyAttentionEngaged;
			private set => _anyAttentionEngaged = value;
		}

		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelVm> Inputs
		{
			get => _inputs;
			private set => _inputs = value;
		}

		/// <summary>
		/// Null rather than an empty collection, so code that enumerates Outputs through the
		/// interface must check for null first.
		/// </summary>
		public ReadOnlyObservableCollection<IChannelVm> Outputs => null;

		public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
		{
			if (isInput && reset)
			{
				SelectedInputChannel = null;
			}

			// Unlike the input branch, this clears the output selection whenever isOutput is true,
			// whatever the value of reset.
			if (isOutput)
			{
				SelectedOutputChannel = null;
			}
		}

	}
}
