/*
 * Builds the channel list for a device with a given number of inputs and outputs, creating one
 * input and one output channel view model per channel, numbered from 1. Each set is exposed
 * through a read-only observable collection, and every channel is also added as a child of this
 * container. The class also tracks which input and which output channel is selected, and it raises
 * a property change only when the selection actually changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.RenveliaWirelessStagebox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [ScopeNamePrefix("AudioChannels.")]
    public class ULXD4_AudioChannelsViewModel : ContainerViewModel, IChannelsVm
    {
        public ULXD4_AudioChannelsViewModel(int numInputs, int numOutputs)
        {
            // Enumerable.Range(1, numInputs) numbers channels from 1, so numInputs = 3 gives
            // channels 1, 2 and 3. A count of zero gives an empty collection, and a negative count
            // makes Range throw.
            Inputs = new ReadOnlyObservableCollection<IChannelVm>(
                new ObservableCollection<IChannelVm>(
                    Enumerable.Range(
                        1, numInputs)
                        .Select(
                            i => new ULXD4_AudioInputChannelViewModel
                            {
                                ChannelNumber = i
                            }).ToArray()));
            
            Outputs = new ReadOnlyObservableCollection<IChannelVm>(
                new ObservableCollection<IChannelVm>(
                    Enumerable.Range(
                        1, numOutputs)
                        .Select(
                            i => new ULXD4_AudioOutputChannelViewModel
                            {
                                ChannelNumber = i
                            }).ToArray()));
            
            // The casts cannot fail, because both collections were filled with these concrete
            // types. ToArray already ran the Select calls once, so the children are the same
            // instances the collections hold.
            AddChildren(Inputs.Cast<ULXD4_AudioInputChannelViewModel>());
            AddChildren(Outputs.Cast<ULXD4_AudioOutputChannelViewModel>());
        }        
        
        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IChannelVm> Inputs { get; }

        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IChannelVm> Outputs { get; }

        public IChannelVm SelectedInputChannel
        {
            get { return selectedInputChannel; }
            set
            {
                // Reference equality skips the notification when the same channel is set again.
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

        public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
        {
            // Nothing changes when reset is false. With all three flags true, both selections are
            // cleared. This method can clear a selection but never set one.
            if (isInput & reset)
                SelectedInputChannel = null;

            if (isOutput & reset)
                SelectedOutputChannel = null;
        }


        private IChannelVm selectedInputChannel;
        private IChannelVm selectedOutputChannel;
    }
}
