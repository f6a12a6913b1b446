/*
 * Tracks which hardware layout group the currently selected console model belongs to, so the
 * general I/O page can react to it. The constructor adds the three shared I/O singletons as
 * children, subscribes to model changes and runs the handler once. This sets the group before any
 * binding reads it, and each later model change re-runs the same switch.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using System;
    using NetworkTypes;
    using UIFramework.Assigner;
    using UtilsLib;
    using ViewModel.IO;
    using ViewModel.SystemCapabilities;

    public class GeneralIoSetupViewModel : ContainerViewModel
    {
        /// <summary>
        /// None is the value while the current model is one the constructor's first ModelChanged
        /// call does not list, such as an unknown model.
        /// </summary>
        public enum HardwareConfiguration { None, Common, L450OrL650, L500Variant, L550Variant }

        private HardwareConfiguration _currentHardwareConfiguration;

        public GeneralIoSetupViewModel()
        {
            AddChildren(LocalIO, MadiConfiguration, BlacklightConfiguration);

            ModelViewModel.Instance.CurrentChanged += ModelChanged;
            ModelChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// There is no default branch, so a model absent from the switch leaves the previous value
        /// untouched. For example, moving from L44 to an unlisted model keeps Common.
        /// </summary>
        private void ModelChanged(object sender, EventArgs e)
        {
            switch (ModelViewModel.Instance.Current)
            {
                case Model.L100:
                case Model.L111:
                case Model.L112:
                case Model.L44:
                case Model.L86:
                case Model.L20SE:
                    CurrentHardwareConfiguration = HardwareConfiguration.Common;
                    break;
                case Model.L450:
				case Model.L650:
                    CurrentHardwareConfiguration = HardwareConfiguration.L450OrL650;
                    break;
                case Model.L550:
                    CurrentHardwareConfiguration = HardwareConfiguration.L550Variant;
                    break;			
                case Model.L500:
                    CurrentHardwareConfiguration = HardwareConfiguration.L500Variant;
                    break;
            }
        }

        /// <summary>
        /// These three properties return process-wide singletons, so every instance of this view
        /// model shares the same children.
        /// </summary>
        public LocalIOViewModel LocalIO => LocalIOViewModel.Instance;
        public MadiConfigurationViewModel MadiConfiguration => MadiConfigurationViewModel.Instance;
        public LiveBlacklightConfigurationViewModel BlacklightConfiguration => LiveBlacklightConfigurationViewModel.Instance;

        public HardwareConfiguration CurrentHardwareConfiguration
        {
            get => _currentHardwareConfiguration;
            set
            {
                // Skipping equal values stops PropertyChanged from firing on a model change that
                // stays within one group, such as L450 to L650.
                if (value == _currentHardwareConfiguration) return;

                _currentHardwareConfiguration = value;
                OnPropertyChanged(nameof(CurrentHardwareConfiguration));
            }
        }
    }
}
