/*
 * Holds a device's numbered input and output channel view models and tracks which channel of each
 * kind is selected. The constructor builds both lists once and numbers channels from 1. It wraps
 * the lists read-only, so no channel can be added or removed later, and registers every channel as
 * a child. The two selection properties raise a change notification only when the value really
 * changes, and SetSelectedChannel can only clear them, never pick a channel.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [ScopeNamePrefix ( "AudioChannels." )]
    public class AxientAudioChannelsViewModel : ContainerViewModel, IChannelsVm
    {
        private readonly ReadOnlyObservableCollection<IChannelVm> inputs;
        private readonly ReadOnlyObservableCollection<IChannelVm> outputs;
        private IChannelVm selectedInputChannel;
        private IChannelVm selectedOutputChannel;

        public AxientAudioChannelsViewModel ( int numInputs, int numOutputs )
        {
            // Channel numbers run from 1 to numInputs, so numInputs 4 gives channels 1, 2, 3 and
            // 4. A count of zero yields an empty list, and a negative count makes Enumerable.Range
            // throw.
            inputs = new ReadOnlyObservableCollection<IChannelVm>(
                new ObservableCollection<IChannelVm>(
                    Enumerable.Range ( 1, numInputs )
                        .Select (
                            number => new AxientAudioInputChannelViewModel { ChannelNumber = number }
                        ).ToArray() )
            );
            outputs = new ReadOnlyObservableCollection<IChannelVm>(
                new ObservableCollection<IChannelVm>(
                    Enumerable.Range ( 1, numOutputs )
                        .Select (
                            number => new AxientAudioOutputChannelViewModel { ChannelNumber = number } )
                        .ToArray() )
            );

            // These casts succeed because both lists were just filled with the concrete channel
            // types. The lists must therefore be built before these calls.
            AddChildren ( Inputs.Cast<AxientAudioInputChannelViewModel>() );
            AddChildren ( Outputs.Cast<AxientAudioOutputChannelViewModel>() );
        }

        [AssignableComponent ( "Inputs" )]
        public ReadOnlyObservableCollection<IChannelVm> Inputs => inputs;

        [AssignableComponent ( "Outputs" )]
        public ReadOnlyObservableCollection<IChannelVm> Outputs => outputs;


        public IChannelVm SelectedInputChannel
        {
            get => selectedInputChannel;
            set {
                // Reference comparison suppresses the notification when the same channel, or null
                // twice in a row, is assigned.
                if ( value == selectedInputChannel ) {
                    return;
                }

                selectedInputChannel = value;
                OnPropertyChanged ( "SelectedInputChannel" );
            }
        }

        public IChannelVm SelectedOutputChannel
        {
            get => selectedOutputChannel;
            set {
                if ( value == selectedOutputChannel ) {
                    return;
                }

                selectedOutputChannel = value;
                OnPropertyChanged ( "SelectedOutputChannel" );
            }
        }

        /// <summary>
        /// Only clears selections. With reset false nothing happens, and isInput and isOutput
        /// decide which of the two selections are set to null.
        /// </summary>
        public void SetSelectedChannel ( bool isInput, bool isOutput, bool reset )
        {
            if ( isInput && reset ) {
                SelectedInputChannel = null;
            }

            if ( isOutput && reset ) {
                SelectedOutputChannel = null;
            }
        }
    }
}
