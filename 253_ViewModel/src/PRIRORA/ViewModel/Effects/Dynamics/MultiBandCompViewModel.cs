/*
 * Exposes a multiband compressor's controls as child view models: sidechain switches, press, hold
 * and status controls for the low, mid and high bands, crossover frequencies, dynamics parameters
 * and per-band meters. LoadInScope binds each control to a named assigner control in the scope it
 * is given. SelectedSoloSourceName follows the legend of the first lit solo source switch and is
 * recomputed whenever OnSoloSourceSwitchChanged runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    public class MultiBandCompViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private string _soloSourceName;

        public EffectsRackType EffectType
        {
            get { return EffectsRackType.MultiBandComp; }
        }
        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged, so bound views refresh each time the switches are rescanned.
        /// </summary>
        public string SelectedSoloSourceName { get { return _soloSourceName; } set { _soloSourceName = value; OnPropertyChanged("SelectedSoloSourceName"); } }

        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        public LedSwitchAssignerControlViewModel SidechainSolo { get; private set; }

        public LedSwitchAssignerControlViewModel BandLowPress { get; private set; }
        public LedSwitchAssignerControlViewModel BandLowHold { get; private set; }
        public LedAssignerControlViewModel BandLowStatus { get; private set; }
        public MultiSwitchViewModel BandLowMultiSwitch { get; private set; }

        public LedSwitchAssignerControlViewModel BandMidPress { get; private set; }
        public LedSwitchAssignerControlViewModel BandMidHold { get; private set; }
        public LedAssignerControlViewModel BandMidStatus { get; private set; }
        public MultiSwitchViewModel BandMidMultiSwitch { get; private set; }

        public LedSwitchAssignerControlViewModel BandHighPress { get; private set; }
        public LedSwitchAssignerControlViewModel BandHighHold { get; private set; }
        public LedAssignerControlViewModel BandHighStatus { get; private set; }
        public MultiSwitchViewModel BandHighMultiSwitch { get; private set; }

        public SelectableRealAssignerControlData LowFreq { get; private set; }
        public SelectableRealAssignerControlData HighFreq { get; private set; }
        
        public SelectableRealAssignerControlData Threshold { get; private set; }
        public SelectableRealAssignerControlData Ratio { get; private set; }
        public SelectableRealAssignerControlData Attack { get; private set; }
        public SelectableRealAssignerControlData Release { get; private set; }
        public SelectableRealAssignerControlData Knee { get; private set; }

        public SelectableRealAssignerControlData MaxGR { get; private set; }
        public SelectableRealAssignerControlData MakeUpGain { get; private set; }

        public MeterViewModel CompressionMeterLow { get; private set; }
        public MeterViewModel CompressionMeterMid { get; private set; }
        public MeterViewModel CompressionMeterHigh { get; private set; }

        public MultiSwitchViewModel SoloSourceMultiSwitch { get; private set; }
        /// <summary>
        /// Array position decides the index in each switch's SoloSource name, and which switch wins
        /// when several LEDs are lit.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] SoloSourceSwitches { get; private set; }

        /// <summary>
        /// Scans the switches in array order and publishes the LongFunctionLegend of the first one
        /// whose LED is on, or an empty string if none is lit. For example, with switches 1 and 3
        /// lit, switch 1's legend is shown.
        /// </summary>
        void UpdateSelectedSoloSourceName()
        {
            foreach (var soloSwitch in SoloSourceSwitches)
            {
                if (soloSwitch.BoolLedState)
                {
                    SelectedSoloSourceName = soloSwitch.LongFunctionLegend;
                    return;
                }
            }
            SelectedSoloSourceName = string.Empty;
        }

        /// <summary>
        /// Ignores sender and arguments and rescans every switch, rather than using only the one
        /// that fired.
        /// </summary>
        void OnSoloSourceSwitchChanged(object sender, EventArgs e)
        {
            UpdateSelectedSoloSourceName();
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The collection initializer calls Dictionary.Add for each pair, so every control must
            // be non-null and a distinct instance, or an exception is thrown before anything is
            // built. Names such as ScSolo and MakeUp differ from the property names, so renaming a
            // property leaves its bound name unchanged.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                { UseExternalKey, "UseExternalKey" },
                { SidechainSolo, "ScSolo" },
                { BandLowPress, "LowButton.PressButton" },
                { BandLowHold, "LowButton.PressHoldButton" },
                { BandLowStatus, "LowButton.StatusLed" },
                { BandMidPress, "MidButton.PressButton" },
                { BandMidHold, "MidButton.PressHoldButton" },
                { BandMidStatus, "MidButton.StatusLed" },
                { BandHighPress, "HighButton.PressButton" },
                { BandHighHold, "HighButton.PressHoldButton" },
                { BandHighStatus, "HighButton.StatusLed" },
                { LowFreq, "LowFreq" },
                { HighFreq, "HighFreq" },
                { Threshold, "Threshold" },
                { Ratio, "Ratio" },
                { Attack, "Attack" },
                { Release, "Release" },
                { Knee, "Knee" },
                { MaxGR, "MaxGR" },
                { MakeUpGain, "MakeUp" },
                { CompressionMeterLow, "CompMeterLow" },
                { CompressionMeterMid, "CompMeterMid" },
                { CompressionMeterHigh, "CompMeterHigh" }
            });

            // Each switch is bound as SoloSource plus its zero-based position, so the third switch
            // becomes SoloSource2. ToDictionary throws on a repeated key, so the same switch
            // instance must not appear twice in the array.
            assignerScope.BuildAssignerControls(SoloSourceSwitches.ToDictionary(soloSwitch => (IBuildsAssignerControl)soloSwitch, soloSwitch => "SoloSource" + Array.IndexOf(SoloSourceSwitches, soloSwitch)));
        }
    }
}
