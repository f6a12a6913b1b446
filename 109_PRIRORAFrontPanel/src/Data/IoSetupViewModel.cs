using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// Groups the local I/O, MADI and Blacklight settings under one setup page; every child is a
    /// shared singleton instance.
    /// </summary>
    public class IoSetupViewModel : ContainerViewModel
    {
        public IoSetupViewModel()
        {
            // Registers the same instances the properties return, so page and bindings share
            // state.
            AddChildren(LocalIO, MadiConfiguration, BlacklightConfiguration);
        }
        public PRIRORA.ViewModel.IO.Live.LocalIOViewModel LocalIO { get { return PRIRORA.ViewModel.IO.Live.LocalIOViewModel.Instance; } }
        public MadiConfigurationViewModel MadiConfiguration { get { return MadiConfigurationViewModel.Instance; } }
        public BlacklightConfigurationViewModel BlacklightConfiguration { get { return BlacklightConfigurationViewModel.Instance; } }
    }
}
