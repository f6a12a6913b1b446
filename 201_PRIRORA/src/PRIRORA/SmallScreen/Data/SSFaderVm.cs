/*
 * Builds the fader section of a small-screen panel as a group of child view models: LED switches,
 * real-valued controls, labels and inputs. The constructor creates every control, registers most
 * of them as children, and keeps the panel-select switch apart in the selectable-controls
 * dictionary. Load then binds each registered control by its property name through an assigner
 * scope with per-console regularity and the "FaderControl." prefix. The constructor must have run
 * before Load, because Load uses the controls as dictionary keys.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SmallScreen.Data
{
    public class SSFaderVm : SelectablePanelViewModel
    {
        public SSFaderVm()
        {
            // This inherited field is set here so that Load can read it later as the scope's
            // regularity.
            m_rootRegularity = AssignerRegularity.PerConsole;
            // Each assignment inside the argument list stores a new instance in its property in
            // the same step. This leaves all sixteen properties non-null and distinct before Load
            // uses them as dictionary keys.
            AddChildren(
                SipIso =                new LedSwitchAssignerControlViewModel(),
                Sip =                   new LedSwitchAssignerControlViewModel(),
                Solo =                  new LedSwitchAssignerControlViewModel(),
                Mute =                  new LedSwitchAssignerControlViewModel(),
                MuteSafe =              new LedSwitchAssignerControlViewModel(),
                GainValue =             new LabelDisplayViewModel(),
                Gain =                  new SelectableRealAssignerControlData(),
                ResetButton =           new LedSwitchAssignerControlViewModel(),
                DimPanelSwitch =        new LedSwitchAssignerControlViewModel(),
                DimLevel =              new RealAssignerControlViewModel(),
                DimValue =              new LabelDisplayViewModel(),
                FaderAutoSoloDim =      new LedSwitchAssignerControlViewModel(),
                CycleSolo1FeedPoint =   new LedSwitchAssignerControlViewModel(),
                CycleSolo2FeedPoint =   new LedSwitchAssignerControlViewModel(),
                Solo1Value =            new InputViewModel(),
                Solo2Value =            new InputViewModel()
            );

            // PanelSelect is created here instead of in AddChildren, under the "FaderSelected"
            // key. It is also left out of the dictionary built in Load.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "FaderSelected", (PanelSelect = new LedSwitchAssignerControlViewModel()) }
            };
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        
        public LedSwitchAssignerControlViewModel SipIso { get; private set; }
        public LedSwitchAssignerControlViewModel Sip { get; private set; }
        public LedSwitchAssignerControlViewModel Solo { get; private set; }
        public LedSwitchAssignerControlViewModel Mute { get; private set; }
        public LedSwitchAssignerControlViewModel MuteSafe { get; private set; }
        public LabelDisplayViewModel GainValue { get; private set; }
        public SelectableRealAssignerControlData Gain { get; private set; }
        public LedSwitchAssignerControlViewModel ResetButton { get; private set; }

        // Dimmer controlls
        public LedSwitchAssignerControlViewModel DimPanelSwitch { get; private set; }
        public RealAssignerControlViewModel DimLevel { get; private set; }
        public LabelDisplayViewModel DimValue { get; private set; }

        // AFS
        public LedSwitchAssignerControlViewModel FaderAutoSoloDim { get; private set; }
         
        public LedSwitchAssignerControlViewModel CycleSolo1FeedPoint { get; private set; }
        public LedSwitchAssignerControlViewModel CycleSolo2FeedPoint { get; private set; }

        public InputViewModel Solo1Value { get; private set; }
        public InputViewModel Solo2Value { get; private set; }

        public override void Load()
        {
            // The base load runs before any of this panel's controls are bound.
            base.Load();

            // The scope takes regular 1, where the small screen's groups list the fader controls.
            // It is disposed as soon as the bindings are built.
            using (var scope = new AssignerScope() {  Regularity = m_rootRegularity,Regular = 1,  NamePrefix = "FaderControl." })
            {
                // Each key is a control instance and each value is its property name from nameof,
                // for example Gain paired with "Gain". Renaming a property therefore changes the
                // name passed to the builder. Dictionary.Add throws on a null or repeated key, so
                // every control must stay a separate, non-null instance.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SipIso, nameof(SipIso) },
                    { Sip, nameof(Sip) },
                    { Solo, nameof(Solo) },
                    { Mute, nameof(Mute) },
                    { MuteSafe, nameof(MuteSafe) },
                    { GainValue, nameof(GainValue) },
                    { Gain, nameof(Gain) },
                    { ResetButton, nameof(ResetButton) },
                    { DimPanelSwitch, nameof(DimPanelSwitch) },
                    { DimLevel, nameof(DimLevel) },
                    { DimValue, nameof(DimValue) },
                    { FaderAutoSoloDim, nameof(FaderAutoSoloDim) },
                    { CycleSolo1FeedPoint, nameof(CycleSolo1FeedPoint) },
                    { CycleSolo2FeedPoint, nameof(CycleSolo2FeedPoint) },
                    { Solo1Value, nameof(Solo1Value) },
                    { Solo2Value, nameof(Solo2Value) },                    
                });
            }
        }
    }
}
