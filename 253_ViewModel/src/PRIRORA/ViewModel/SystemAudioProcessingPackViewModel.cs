/*
 * Exposes one shared view model that mirrors the console-wide audio processing pack setting held
 * on the audio server. It holds an enum control for the current pack and six LED switches, one
 * each for None and Pack1 to Pack5. The static constructor builds the lazy instance and calls
 * Load, which binds every control to its network function id. When the current pack value changes,
 * or any switch's LongFunctionLegend changes, the matching switch's legend is copied into
 * CurrentPackDescription, which raises a property change.
 */
using System;
using System.ComponentModel;

using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel
{
    public class SystemAudioProcessingPackViewModel : ContainerViewModel
    {
        /// <summary>
        /// Because the static constructor reads Instance, this value is created at type
        /// initialisation, not on the first read by a caller.
        /// </summary>
        private static Lazy<SystemAudioProcessingPackViewModel> instance = new Lazy<SystemAudioProcessingPackViewModel>(() => new SystemAudioProcessingPackViewModel());
        private EnumAssignerControlViewModel<AudioProcessingPack> currentPack = new EnumAssignerControlViewModel<AudioProcessingPack>();
        private LedSwitchAssignerControlViewModel selectPackNone = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel selectPack1 = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel selectPack2 = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel selectPack3 = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel selectPack4 = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel selectPack5 = new LedSwitchAssignerControlViewModel();
        
        private String currentPackDescription;

        /// <summary>
        /// Runs once, before the first use of any static member, so the shared instance is bound to
        /// the network before anyone sees it. An instance made with the public constructor is not
        /// loaded by this path.
        /// </summary>
        static SystemAudioProcessingPackViewModel()
        {
            Instance.Load();
        }

        public SystemAudioProcessingPackViewModel()
        {
            AddChildren(currentPack, selectPackNone, selectPack1, selectPack2, selectPack3, selectPack4, selectPack5);
            // The handler's optional parameters let it serve as this event handler and also be
            // called with no arguments.
            CurrentPack.ValueChanged += UpdateCurrentPackDescription;

            // record the descriptions of the pack
            SelectPackNone.PropertyChanged += OnSelectPackPropertyChanged;
            // Every switch is watched, not only the selected one, because a legend can arrive
            // before or after the pack value and the description must follow whichever comes last.
            SelectPack1.PropertyChanged += OnSelectPackPropertyChanged;
            SelectPack2.PropertyChanged += OnSelectPackPropertyChanged;
            SelectPack3.PropertyChanged += OnSelectPackPropertyChanged;
            SelectPack4.PropertyChanged += OnSelectPackPropertyChanged;
            SelectPack5.PropertyChanged += OnSelectPackPropertyChanged;
        }

        public static SystemAudioProcessingPackViewModel Instance
        {
            get { return instance.Value; }
        }

        public EnumAssignerControlViewModel<AudioProcessingPack> CurrentPack
        {
            get { return currentPack; }
        }

        public LedSwitchAssignerControlViewModel SelectPackNone
        {
            get { return selectPackNone; }
        }

        public LedSwitchAssignerControlViewModel SelectPack1
        {
            get { return selectPack1; }
        }

        public LedSwitchAssignerControlViewModel SelectPack2
        {
            get { return selectPack2; }
        }

        public LedSwitchAssignerControlViewModel SelectPack3
        {
            get { return selectPack3; }
        }

        public LedSwitchAssignerControlViewModel SelectPack4
        {
            get { return selectPack4; }
        }

        public LedSwitchAssignerControlViewModel SelectPack5
        {
            get { return selectPack5; }
        }

        /// <summary>
        /// Description of the currently selected pack.
        /// </summary>
        public String CurrentPackDescription
        {
            get { return currentPackDescription; }
            set
            {
                // Raises the notification only on a real change. A legend change on a switch that
                // is not selected recomputes the same text and so stays silent.
                if (currentPackDescription != value)
                {
                    currentPackDescription = value;
                    OnPropertyChanged("CurrentPackDescription");
                }
            }
        }

        private void OnSelectPackPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property by its name string, so renaming LongFunctionLegend would
            // silently stop description updates.
            if (e.PropertyName == "LongFunctionLegend") UpdateCurrentPackDescription();
        }

        /// <summary>
        /// Maps the current enum value to the switch of the same pack. For example, with
        /// CurrentPack.Value at Pack3 the description becomes SelectPack3.LongFunctionLegend.
        /// </summary>
        private void UpdateCurrentPackDescription(object sender = null, EventArgs e = null)
        {
            var key = CurrentPack.Value;
            switch (key)
            {
                case AudioProcessingPack.None:
                    CurrentPackDescription = SelectPackNone.LongFunctionLegend;
                    break;
                case AudioProcessingPack.Pack1:
                    CurrentPackDescription = SelectPack1.LongFunctionLegend;
                    break;
                case AudioProcessingPack.Pack2:
                    CurrentPackDescription = SelectPack2.LongFunctionLegend;
                    break;
                case AudioProcessingPack.Pack3:
                    CurrentPackDescription = SelectPack3.LongFunctionLegend;
                    break;
                case AudioProcessingPack.Pack4:
                    CurrentPackDescription = SelectPack4.LongFunctionLegend;
                    break;
                case AudioProcessingPack.Pack5:
                    CurrentPackDescription = SelectPack5.LongFunctionLegend;
                    break;
                // Any enum value without a case clears the description and asserts. A new pack
                // needs its own field, child, subscription, case and Load line to be shown.
                default:
                    CurrentPackDescription = String.Empty;
                    PriroraAssert.Assert(false, String.Format("Failed to find description for pack {0}", key));
                    break;
            }
        }

        public override void Load()
        {
            // The base load runs first, then each control is bound. All seven ids share the
            // per-console regularity, the zero arguments and the audio server location. Only the
            // name differs: the switch names add the pack member name to the base name of the enum
            // control.
            base.Load();

            CurrentPack.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPackNone.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.None", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPack1.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.Pack1", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPack2.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.Pack2", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPack3.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.Pack3", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPack4.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.Pack4", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            SelectPack5.BuildAutomaticControlAndAssign(new NetworkFunctionId("SystemAudioProcessingPack.Pack5", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
        }
    }
}
