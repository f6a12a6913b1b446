using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.SetupMenu.ViewModels.Live;

namespace PRIRORA.FrontPanel.Data.IOSetup
{

    /// <summary>
    /// Hosts the general I/O setup tabs, whose view models are all shared instances.
    /// </summary>
    public class GeneralIoSetupViewModel : ContainerViewModel
    {
        public GeneralIoSetupViewModel()
        {
            // The children are the shared instances, so this container holds the same objects as
            // every other user of them.
            AddChildren(LocalIO,
            MadiConfiguration,
            BlacklightConfiguration
            );
        }
        /// <summary>
        /// The local IO configuration tab is hosted locally in
        /// this application and is provided by 
        /// LocalIOViewModel
        /// </summary>
        
        public ViewModel.IO.LocalIOViewModel LocalIO
        {
            // Returns the shared instance on every read, so no separate state is held for this
            // page.
            get { return ViewModel.IO.LocalIOViewModel.Instance; }
        }

        /// <summary>
        /// The MADI configuration VM
        /// </summary>
        public MadiConfigurationViewModel MadiConfiguration
        {
            get { return MadiConfigurationViewModel.Instance; }
        }

        /// <summary>
        /// The BlackLight configuration VM
        /// </summary>
        public LiveBlacklightConfigurationViewModel BlacklightConfiguration
        {
            get { return LiveBlacklightConfigurationViewModel.Instance; }
        }
    }
}
