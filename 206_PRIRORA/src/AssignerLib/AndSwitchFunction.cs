using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Shows on only when every combined switch is in its wanted state.
    /// </summary>
    public class AndSwitchFunction : CombineSwitchesFunction
    {
        private readonly bool m_passOnSurfaceId;      // Don't want to do this for mixed sources surface and remote

        protected override void ControlDisplayed()
        {
            if (m_initComplete)
            {
                bool andResult = true;

                for (int i=0; i<m_switchControls.Length; i++)
                {
                    bool isOn = false;
                    HelperControl control = m_switchControls[i];

                    // checking that output is Valid (and not AnyValid) is important - generic logical operators may deadlock otherwise
                    if (control.PrepareData != null && control.PrepareData.OutputValid == OutputValidity.Valid && control.DisplayData != null)
                    {
                        bool ledStatusIsOn = (control.DisplayData.LedStatus != LedStatus.Off);
                        // Without desired states, any LED status other than Off counts as on; with
                        // them, each control must match its own entry.
                        isOn = (m_desiredStates == null) 
                            ? ledStatusIsOn
                            : ledStatusIsOn == m_desiredStates[i];
                    }
                    if (!isOn)
                    {
                        andResult = false;
                        // One failing control decides the result, so the remaining controls are
                        // not checked.
                        break;
                    }
                }

                SendToDisplays(andResult ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }


        protected override internal void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sveArgs = e as SwitchValueEventArgs;

            if (sveArgs != null)
            {
                // at least with surface control, only non-parity script uses this function, 
                // so will only ever get one PersistentOn - PersistentOff pair when the q is toggled
                // - therefore don't need to worry about pairing up {On,On} Input with {Off,Off} Input
                foreach (HelperControl ctrl in m_switchControls)
                {
                    // With m_passOnSurfaceId, a PersistentOn is sent on as a PressOn carrying the
                    // same surface id; every other event is forwarded unchanged.
                    ctrl.SendValueToFunction(m_passOnSurfaceId && sveArgs.SwitchValue == SwitchEventType.PersistentOn
                        ? new SwitchValueEventArgs(SwitchEventType.PressOn, sveArgs.SurfaceId) 
                        : sveArgs);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
            }
        }
    }
}
