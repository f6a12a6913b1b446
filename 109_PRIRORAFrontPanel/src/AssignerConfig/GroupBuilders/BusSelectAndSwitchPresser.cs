using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// A bus select that also presses a switch: its LED is the bus select's, a press goes to the bus
    /// select, and a press that turns it on presses the switch too (the selected mute group choosing
    /// the function panel's mute group page).
    /// </summary>
    public class BusSelectAndSwitchPresser : CombineSwitchesFunction
    {
        public BusSelectAndSwitchPresser(string name, AssignerRegularity regularity, int regular, int index,
            NetworkFunctionId busSelectFunctionId, NetworkFunctionId switchFunctionId)
            : base(name, regularity, regular, index, null, new FunctionId[] { busSelectFunctionId, switchFunctionId }, false,
                   LedColourType.NotSet, null, new[] { true, false })
        {
            DoInitialUpdate();
        }

        private bool BusSelectOn
        {
            get
            {
                var busSelect = m_switchControls[0];
                return busSelect.DisplayData != null && busSelect.DisplayData.LedStatus != LedStatus.Off;
            }
        }

        protected override void ControlDisplayed()
        {
            if (m_initComplete)
            {
                SendToDisplays(BusSelectOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs switchValue)
            {
                bool turnsOn = switchValue.SwitchValue == SwitchEventType.On ||
                               (switchValue.SwitchValue == SwitchEventType.Press && !BusSelectOn);
                m_switchControls[0].SendValueToFunction(switchValue);
                if (turnsOn)
                {
                    m_switchControls[1].SendValueToFunction(new SwitchValueEventArgs(SwitchEventType.On, switchValue.SurfaceId));
                }
            }
        }
    }
}
