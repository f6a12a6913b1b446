/*
 * Holds two neighbouring digital output channels as a pair. Unlike the input pair, it has no
 * controls, children, scope prefix or index, and Enabled is always true.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SB_16_12.ViewModels
{
    public class DigitalOutputChannelPairViewModel : ContainerViewModel, IOutputChannelPairVm
    {
        public DigitalOutputChannelPairViewModel(IChannelVm first, IChannelVm second)
        {
            First = first;
            Second = second;
        }

        public bool Enabled => true;

        public IChannelVm First  { get; private set; }

        public IChannelVm Second  { get; private set; }
    }
}
