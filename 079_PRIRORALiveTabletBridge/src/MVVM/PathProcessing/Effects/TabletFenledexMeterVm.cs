/*
 * Extends the small-screen FENLEDEX meter view model for the tablet with two meter view models,
 * one fill-level and one dB readout, which LoadInScope binds to named controls. LoadInScope also
 * subscribes OnOptionsUpdated to LED state changes on the Uncalibrated switch and the three
 * weighting switches, so MeterUnits is rebuilt whenever one of them toggles.
 * UpdateFENLEDEXMeterValue copies both meters' levels into bindable arrays. Its owner must call it
 * repeatedly, because nothing here schedules it.
 */
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.MeterSlotsLib;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletFenledexMeterVm : FenledexMeterSmallScreenViewModel
    {
        /// <summary>
        /// Both arrays and MeterUnits stay null until UpdateFENLEDEXMeterValue or the first LED
        /// change assigns them.
        /// </summary>
        private double[] m_fenledexMeterReadout;
        private double[] m_fenledexMeterValue;
        private string m_meterUnits;

        public TabletMeteredSignaldBLevel TabFENLEDEXMeterReadout { get; private set; }

        public double[] FENLEDEXMeterReadout
        {
            get { return m_fenledexMeterReadout; }
            private set { m_fenledexMeterReadout = value; OnPropertyChanged(nameof(FENLEDEXMeterReadout)); }
        }

        public TabletMeteredSignalFillLevelVm TabFENLEDEXMeter { get; private set; }

        public double[] FENLEDEXMeterValue
        {
            get { return m_fenledexMeterValue; }
            private set { m_fenledexMeterValue = value; OnPropertyChanged(nameof(FENLEDEXMeterValue)); }
        }

        public string MeterUnits
        {
            get { return m_meterUnits; }
            private set { m_meterUnits = value; OnPropertyChanged(nameof(MeterUnits)); }
        }

        /// <summary>
        /// The meters are created here so they already exist when LoadInScope uses them as keys in
        /// the dictionary given to BuildAssignerControls.
        /// </summary>
        public TabletFenledexMeterVm()
        {
            TabFENLEDEXMeter = new TabletMeteredSignalFillLevelVm();
            TabFENLEDEXMeterReadout = new TabletMeteredSignaldBLevel();
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { TabFENLEDEXMeter, "TabFENLEDEXMeter" },
                { TabFENLEDEXMeterReadout, "TabFENLEDEXMeterReadout"}
            });

            TabFENLEDEXMeter.SetMeterDisplayType(MeterDisplayType.Fenledex);
            // LoadInScope never calls OnOptionsUpdated itself, so MeterUnits is first set by an
            // LED change. Each further LoadInScope call adds another subscription to each switch.
            Uncalibrated.BoolLedStateChanged += OnOptionsUpdated;
            ZWeighting.BoolLedStateChanged += OnOptionsUpdated;
            AWeighting.BoolLedStateChanged += OnOptionsUpdated;
            CWeighting.BoolLedStateChanged += OnOptionsUpdated;
        }

        public void UpdateFENLEDEXMeterValue()
        {
            // Every call reassigns both properties and raises two change notifications, even when
            // the levels are unchanged.
            FENLEDEXMeterValue = TabFENLEDEXMeter.GetMeterLevelsAsDoubleArray();
            FENLEDEXMeterReadout = TabFENLEDEXMeterReadout.GetMeterLevelsAsDoubleArray();
        }

        /// <summary>
        /// The weightings are checked in the order Z, A, C, so the first lit one wins. With none
        /// lit and Uncalibrated off this gives "dB()FENLEDEX"; with A lit and Uncalibrated on it gives
        /// "dB(A)".
        /// </summary>
        public void OnOptionsUpdated(object sender, System.EventArgs eventArgs)
        {
            string unitsStr = "dB(";

            if (ZWeighting.BoolLedState)
            {
                unitsStr += "Z";
            }
            else if (AWeighting.BoolLedState)
            {
                unitsStr += "A";
            }
            else if (CWeighting.BoolLedState)
            {
                unitsStr += "C";
            }

            unitsStr += Uncalibrated.BoolLedState ? ")" : ")FENLEDEX";


            MeterUnits = unitsStr;
        }

    }
}
