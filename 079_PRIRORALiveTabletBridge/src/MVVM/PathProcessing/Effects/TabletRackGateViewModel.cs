/*
 * Gives the tablet a gate status reading for the rack gate. It keeps its own compression level
 * meter and registers it with the assigner scope alongside the base controls. When called,
 * UpdateGateStatus reduces that meter's first bar to one number in GateMeterValue. A live reading
 * wins; with none, the base gate's enabled state chooses between the closed and off constants.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletRackGateViewModel : RackGateSmallScreenViewModel
    {
        // need a global instance of "TabletMeteredCompressionLevel" in tablet since the threshold should {0,-1} but base.GateMeter.Threshold has {NaN}
        private readonly TabletMeteredCompressionLevel TabletGateMeter;

        /// <summary>
        /// Fallback codes for GateMeterValue when no raw reading exists: an enabled gate reports
        /// closed, a disabled gate reports off.
        /// </summary>
        private const double METER_OFF_DSP = 9;
        private const double METER_CLOSED_DSP = 0;

        private double m_gateMeterValue; public double GateMeterValue
        {
            get { return m_gateMeterValue; }
            private set
            {
                m_gateMeterValue = value;
                OnPropertyChanged("GateMeterValue");
            }
        }

        public TabletRackGateViewModel()
        {
            TabletGateMeter = new TabletMeteredCompressionLevel();
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { TabletGateMeter, "TabletGateMeter" }
            });
        }

        // for tabulation, gate meter shows (open, closed, unknown) in tablet, gr meter shows gain reduction
        public void UpdateGateStatus()
        {
            // Starts as NaN so the first entry is taken whatever its value. Later NaN entries
            // never replace a number, because a number's CompareTo(NaN) is positive. For example,
            // entries 2, NaN and 5 give 5.
            double gateMeter = double.NaN;

            // With no bars, GateMeterValue keeps its last value.
            if (TabletGateMeter != null && TabletGateMeter.SingleMeterBars !=null
                 && TabletGateMeter.SingleMeterBars.Count > 0)
            {
                var bar = TabletGateMeter.SingleMeterBars[0];
                if (bar != null)
                {
                    foreach (var meter in bar.MeterEntries)
                    {
                        var value = MeterSlots.GetRawMeterValue(meter);
                        if (double.IsNaN(gateMeter) || gateMeter.CompareTo(value) < 0)
                        {
                            gateMeter = value;
                        }
                    }
                }

                // Reached when the bar is null, has no entries, or all its entries are NaN.
                if (double.IsNaN(gateMeter))
                {
                    if (GateMeter.Enabled.BoolLedState)
                    {
                        gateMeter = METER_CLOSED_DSP;
                    }
                    else
                    {
                        gateMeter = METER_OFF_DSP;
                    }
                }

                GateMeterValue = gateMeter;
            }
        }
    }
}
