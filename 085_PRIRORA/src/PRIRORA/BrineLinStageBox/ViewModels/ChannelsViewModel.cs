/*
 * Builds the channel container for a device: one InputChannelViewModel per analogue input,
 * numbered from 1, exposed through a read-only collection and registered as children. It also
 * tracks the selected input and output channel and raises a property change only when a selection
 * actually changes. Outputs always returns null, so SetSelectedChannel leaves the output selection
 * null whether or not reset is requested.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    public class ChannelsViewModel : ContainerViewModel, IChannelsVm
    {
        readonly ReadOnlyObservableCollection<IChannelVm> inputs;
        IChannelVm selectedInputChannel;
        IChannelVm selectedOutputChannel;

        public ChannelsViewModel(int analogueInputCount = 0)
        {
            // Enumerable.Range(1, count) yields channel numbers 1 to count, so 8 gives channels 1
            // through 8; the default of 0 gives an empty list, and a negative count throws
            // ArgumentOutOfRangeException.
            var channels = new ObservableCollection<IChannelVm>(
                Enumerable.Range(1, analogueInputCount)
                    .Select(channelNumber => new InputChannelViewModel() {ChannelNumber = channelNumber})
                );
            this.inputs = new ReadOnlyObservableCollection<IChannelVm>(channels);
            // The cast cannot fail, because every element was created as an InputChannelViewModel
            // just above.
            AddChildren(channels.Cast<InputChannelViewModel>());
        }

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IChannelVm> Inputs => inputs;

        public ReadOnlyObservableCollection<IChannelVm> Outputs => null;

        public IChannelVm SelectedInputChannel
        {
            get { return selectedInputChannel; }
            set
            {
                // On interface types this is a reference comparison, so setting the same channel
                // again sends no notification.
                if (value == selectedInputChannel)
                    return;
                selectedInputChannel = value;
                OnPropertyChanged(nameof(SelectedInputChannel));
            }
        }
        public IChannelVm SelectedOutputChannel
        {
            get { return selectedOutputChannel; }
            set
            {
                if (value == selectedOutputChannel)
                    return;
                selectedOutputChannel = value;
                OnPropertyChanged(nameof(SelectedOutputChannel));
            }
        }

        /// <summary>
        /// With reset true the chosen selection is cleared; otherwise it moves to the first channel
        /// of that list, or null when the list is empty.
        /// </summary>
        public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
        {
            if (isInput)
                SelectedInputChannel = reset ? null : Inputs?.FirstOrDefault();
            if (isOutput)
                SelectedOutputChannel = reset ? null : Outputs?.FirstOrDefault();
        }
    }
}
