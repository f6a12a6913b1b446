/*
 * Cycles a selection through a fixed set of switch functions. Each persistent press finds the
 * helper that is lit, then presses and releases the next helper in order, wrapping back to the
 * first. The helpers are built and assigned by the CombineSwitchesFunction constructor. This class
 * only reacts to its own input, and drives its own LED from the press state rather than from the
 * helpers.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class CycleSwitchesFunction : CombineSwitchesFunction
    {
        public CycleSwitchesFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, NetworkFunctionId[] functionIdsToCycle, LedColourType baseColour = LedColourType.Grey)
            : base(name, regularity, regular, index, legends, functionIdsToCycle, true, baseColour)
        {
            // Output is always valid here because true is passed to the base. DoInitialUpdate
            // marks initialisation done, so helper prepare callbacks are acted on from then on.
            DoInitialUpdate();
        }



        /// <summary>
        /// Left empty so that changes on the helpers never alter this function's LED; only Input
        /// does.
        /// </summary>
        protected override void ControlDisplayed()
        {
        }


        protected override internal void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sveArgs = e as SwitchValueEventArgs;

            if (sveArgs != null)
            {
                if (sveArgs.SwitchValue == SwitchEventType.On)
                {
                    SendToDisplays(LedValueEventArgs.On);
                }

                int selectedIndex = 0;

                if (sveArgs.SwitchValue == SwitchEventType.PersistentOn)
                {
                    // If several helpers are lit, the last one wins. With three helpers and helper
                    // 1 lit, selectedIndex becomes 2. With helper 2 lit it wraps to 0, and with
                    // none lit it stays 0.
                    for (int i = 0; i < m_switchControls.Length; i++)
                    {
                        HelperControl ctrl = m_switchControls.GetValue(i) as HelperControl;
                        if (null != ctrl && ctrl.PrepareData != null && ctrl.PrepareData.OutputValid == OutputValidity.Valid && ctrl.DisplayData != null && ctrl.DisplayData.LedStatus == LedStatus.On)
                        {
                            selectedIndex = i + 1;
                            selectedIndex %= m_switchControls.Length;
                        }
                    }

                    HelperControl selectedControl = m_switchControls.GetValue(selectedIndex) as HelperControl;
                    if (null != selectedControl)
                    {
                        // An On followed by an Off is sent so the chosen function sees a complete
                        // press and release.
                        selectedControl.SendValueToFunction(new SwitchValueEventArgs(SwitchEventType.PersistentOn, sveArgs.SurfaceId));
                        selectedControl.SendValueToFunction(new SwitchValueEventArgs(SwitchEventType.PersistentOff, sveArgs.SurfaceId));
                    }
                }
                else if (sveArgs.SwitchValue == SwitchEventType.PersistentOff)
                {
                    if (null != m_switchControls.GetValue(selectedIndex) as HelperControl)
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
            }
        }
    }
}
