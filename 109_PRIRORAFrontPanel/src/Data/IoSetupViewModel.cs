/*
 * Groups three view models under one container view model, exposing each through a property that
 * reads its type's static Instance rather than creating a new object.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.SetupMenu.ViewModels.Live;

namespace PRIRORA.FrontPanel.Data
{
    public class IoSetupViewModel : ContainerViewModel
    {
        public IoSetupViewModel()
        {
            // Registers the values of the three properties below as this container's children, so
            // each child comes from its type's static Instance.
            AddChildren(LocalIO, MadiConfiguration, BlacklightConfiguration);
        }
        public PRIRORA.ViewModel.IO.LocalIOViewModel LocalIO { get { return PRIRORA.ViewModel.IO.LocalIOViewModel.Instance; } }
        public MadiConfigurationViewModel MadiConfiguration { get { return MadiConfigurationViewModel.Instance; } }
        public LiveBlacklightConfigurationViewModel BlacklightConfiguration { get { return LiveBlacklightConfigurationViewModel.Instance; } }
    }
}
