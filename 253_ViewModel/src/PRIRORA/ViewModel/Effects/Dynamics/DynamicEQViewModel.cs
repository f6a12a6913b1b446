using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    /// <summary>
    /// The assigner view model for the dynamic EQ is responsible for defining and initializing the
    /// UI assigner controls which allow for the mapping of the dynamic EQ OSC controls. It also
    /// acts as the glue between the assigner control view models and the front end UI controls
    /// </summary>
    public class DynamicEQViewModel :  ContainerViewModel, ILoadsInAssignerScope
    {
        #region OSC Input Assigners

        // To add new OSC addresses to the controls exposed by the Dynamic EQ, add a new UI element
        // to the xml configuration file, then construct a new assigner control view model here,
        // add the new view model to the initialization list in "LoadInScope" and pass the string
        // version of the OSC address along with it.


        //Button1MultiSwitch:
        public LedSwitchAssignerControlViewModel Band1Press { get; private set; }
        public LedSwitchAssignerControlViewModel Band1Hold { get; private set; }
        public LedAssignerControlViewModel Band1Status { get; private set; }
        public MultiSwitchViewModel Band1MultiSwitch { get; private set; }

        //Button2MultiSwitch:
        public LedSwitchAssignerControlViewModel Band2Press { get; private set; }
        public LedSwitchAssignerControlViewModel Band2Hold { get; private set; }
        public LedAssignerControlViewModel Band2Status { get; private set; }
        public MultiSwitchViewModel Band2MultiSwitch { get; private set; }


        //Button3MultiSwitch:
        public LedSwitchAssignerControlViewModel Band3Press { get; private set; }
        public LedSwitchAssignerControlViewModel Band3Hold { get; private set; }
        public LedAssignerControlViewModel Band3Status { get; private set; }
        public MultiSwitchViewModel Band3MultiSwitch { get; private set; }


        //Button4MultiSwitch:
        public LedSwitchAssignerControlViewModel Band4Press { get; private set; }
        public LedSwitchAssignerControlViewModel Band4Hold { get; private set; }
        public LedAssignerControlViewModel Band4Status { get; private set; }
        public MultiSwitchViewModel Band4MultiSwitch { get; private set; }

        // EffectsRack type is used in the naming of OSC addresses for this effect.
        public EffectsRackType EffectType { get; private set; }

        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        public LedSwitchAssignerControlViewModel ScSolo { get; private set; }

        public SelectableRealAssignerControlData Freq { get; private set; }
        public SelectableRealAssignerControlData Q { get; private set; }
        public SelectableRealAssignerControlData Gain { get; private set; }
        public SelectableRealAssignerControlData Threshold { get; private set; }
        public SelectableRealAssignerControlData Ratio { get; private set; }
        public SelectableRealAssignerControlData Attack { get; private set; }
        public SelectableRealAssignerControlData Release { get; private set; }
        #endregion

        #region Ui Model 

        #region Metering
        public MeterViewModel MeterBand1 { get; private set; }
        public MeterViewModel MeterBand2 { get; private set; }
        public MeterViewModel MeterBand3 { get; private set; }
        public MeterViewModel MeterBand4 { get; private set; }

        #endregion

        #region Filter Type
        public LabelDisplayViewModel FilterButtonLabel { get; private set; }

        public LedSwitchAssignerControlViewModel FiltTypeBell { get; private set; }
        public LedSwitchAssignerControlViewModel FiltTypeLowShelf { get; private set; }
        public LedSwitchAssignerControlViewModel FiltTypeHighShelf { get; private set; }
        #endregion

        // The "solo section" buttons are the switches which enter different "modes" in the effect's
        // UI eg. entering band 2 mode will bring the 2nd band's controls into focus
        public MultiSwitchViewModel SoloSectionMultiSwitch { get; private set; }
        /// <summary>
        /// The array order defines the OSC addresses: the element at index 0 becomes
        /// "SoloSection0", and so on. Reordering or inserting switches changes the addresses of the
        /// ones after the change.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] SoloSectionSwitches { get; private set; }

        // A string which represents the name of the currently selected "soloed" section
        // "Band 2" or "Band 3"
        // Setting this string with a value which doesn't match any of the defined soloed section 
        // names, will set all the UI controls of the effect to "grey" mode which is used when
        // nothing is selected.
        private string _selectedSoloSectionName;
        public string SelectedSoloSectionName
        { 
            get { return _selectedSoloSectionName; }
            set
            {
                // The change notification is raised on every assignment, even when the value is
                // unchanged. Bindings therefore refresh after each solo change.
                _selectedSoloSectionName = value;
                OnPropertyChanged("SelectedSoloSectionName");
            }
        }

        public MultiSwitchViewModel FilterTypeMultiSwitch { get; private set; }
        #endregion

        #region OSC Input & Ui Event Handlers
        /// <summary>
        /// Finds the first solo switch whose LED is lit and publishes its long legend. If more than
        /// one is lit, the earliest in the array wins. If none is lit, the name is cleared.
        /// </summary>
        private void UpdateSelectedSoloSectionName()
        {
            foreach (var soloSectionButton in SoloSectionSwitches)
            {
                // BoolLedState is read here, so the LED state must already reflect the press by
                // the time the solo change event is handled. Otherwise the name lags one step
                // behind.
                if (soloSectionButton.BoolLedState)
                {
                    SelectedSoloSectionName = soloSectionButton.LongFunctionLegend;
                    return;
                }
            }
            // An empty name matches no section, which puts every control into the grey "nothing
            // selected" mode.
            SelectedSoloSectionName = string.Empty;
        }

        /// <summary>
        /// Any solo switch change recomputes the name from the full array, so the result does not
        /// depend on which switch raised the event.
        /// </summary>
        private void OnSoloSectionChanged(object sender, System.EventArgs e)
        {
            UpdateSelectedSoloSectionName();
        }

        #endregion

        /// <summary>
        /// Every control listed here must be constructed before this runs. A null key makes the
        /// dictionary throw, and the same instance listed twice throws as a duplicate key. Each
        /// string only needs to be unique within this effect. The EffectType-based prefix keeps it
        /// apart from other effects.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each Assigner control needs a unique OSC address which is created by appending
            // unique strings which describe the UI element. These strings are mapped to the UI
            // elements here.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                //Button 1 Multi switch
                {Band1Press, "F1Button.PressButton"},
                {Band1Hold, "F1Button.PressHoldButton"},
                {Band1Status, "F1Button.StatusLed"},
         
                //Multi Switch 2
                {Band2Press, "F2Button.PressButton"},
                {Band2Hold, "F2Button.PressHoldButton"},
                {Band2Status, "F2Button.StatusLed"},
                
                //Multi Switch 3
                {Band3Press, "F3Button.PressButton"},
                {Band3Hold, "F3Button.PressHoldButton"},
                {Band3Status, "F3Button.StatusLed"},
         
                //Multi switch 4
                {Band4Press, "F4Button.PressButton"},
                {Band4Hold, "F4Button.PressHoldButton"},
                {Band4Status, "F4Button.StatusLed"},

                {UseExternalKey, "UseExternalKey"},

                {ScSolo, "ScSolo"},

                {Freq, "Freq"},
                {Q, "Q"},
                {Gain, "Gain"},
                {Threshold, "Threshold"},
                {Ratio, "Ratio"},
                {Attack,"Attack"},
                {Release,"Release"},
                
                //Metering
                {MeterBand1, "MeterBand1"},
                {MeterBand2, "MeterBand2"},
                {MeterBand3, "MeterBand3"},
                {MeterBand4, "MeterBand4"},

                {FilterButtonLabel, "FilterButtonLabel"},
                {FiltTypeBell, "FiltTypeBell"},
                {FiltTypeLowShelf, "FiltTypeLowShelf"},
                {FiltTypeHighShelf, "FiltTypeHighShelf"},
                });

            // The solo section buttons are just an array of LedSwitchAssignerControlViewModels, so
            // here we loop through them and add them to the control's initialization list using
            // unique OSC address strings.
            assignerScope.BuildAssignerControls(SoloSectionSwitches.ToDictionary(
                (soloSectionSwitch) => (IBuildsAssignerControl)soloSectionSwitch,
                (soloSectionSwitch) => "SoloSection" + System.Array.IndexOf(SoloSectionSwitches, soloSectionSwitch)));
        }

        private static LedSwitchAssignerControlViewModel CreateSoloSectionSwitch(int index)
        {
            return new LedSwitchAssignerControlViewModel();
        }
    }
}
