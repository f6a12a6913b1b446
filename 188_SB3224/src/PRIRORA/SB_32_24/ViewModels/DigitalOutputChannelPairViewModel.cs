/*
 * Holds two output channel view models supplied by the caller and exposes them as First and
 * Second. Unlike the digital input pair, it adds no child controls and has no switch.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using TempestDante.IODevice.ViewModels;

    using UIFramework.Assigner;

    public class DigitalOutputChannelPairViewModel : ContainerViewModel, IOutputChannelPairVm
    {
        #region ctors...

        public DigitalOutputChannelPairViewModel(IChannelVm first, IChannelVm second)
        {
            // The references are kept as given, and the private setters fix the pair once
            // constructed.
            this.First = first;
            this.Second = second;
        }

        #endregion

        #region IOutputChannelPairVm Implementation. . .

        public bool Enabled => true;

        public IChannelVm First
        {
            get;
            private set;
        }

        public IChannelVm Second
        {
            get;
            private set;
        }

        #endregion
    }
}
