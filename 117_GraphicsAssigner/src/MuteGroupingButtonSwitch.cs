/*
 * Mute grouping switch that fronts two per-console controls: one bound to
 * "MuteGroupingMasterSwitch" and one bound to "MuteGroupingMasterSetupSwitch", both at this
 * function's index. Prepare events from the master control set this function's input and output
 * validity. The LED shown on displays is chosen from the last LED status each control reported.
 * Switch presses are routed to one of the two controls depending on whether the setup control has
 * reported any status yet.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

public class MuteGroupingButtonSwitch : AssignerFunction
{
    private AutoEventAssignerControl m_txFilter;
    private AutoEventAssignerControl m_receiveFilter;
    /// <summary>
    /// Last LED status from the master control; it stays NotSet until that control first reports.
    /// </summary>
    private LedStatus m_standAloneStatus = LedStatus.NotSet;
    /// <summary>
    /// Last LED status from the setup control; it also decides where Input routes switch presses.
    /// </summary>
    private LedStatus m_groupingStatus = LedStatus.NotSet;

    public MuteGroupingButtonSwitch(string name, int regular, AssignerRegularity regularity, int index)
        : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
    {
        m_txFilter = new AutoEventAssignerControl(name + "_MasterSwitchCtrl", AssignerRegularity.PerConsole);
        m_receiveFilter = new AutoEventAssignerControl(name + "_MasterSetupSwitchControl", AssignerRegularity.PerConsole);

        m_txFilter.PrepareChanged += MasterSwitchPrepareChanged;
        m_txFilter.DisplayChanged += MasterSwitchDisplayChanged;
        m_receiveFilter.DisplayChanged += MasterSetupSwitchDisplayChanged;

        // Both controls are assigned in the constructor, so their events can arrive as soon as
        // construction ends.
        Assigner.TheAssigner.AssignByName(m_txFilter, "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, index, AssignerFunctionLocation.Here);
        Assigner.TheAssigner.AssignByName(m_receiveFilter, "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, index, AssignerFunctionLocation.Here);
    }


    /// <summary>
    /// Only the master control's prepare events drive validity; the setup control's prepare events
    /// are not subscribed.
    /// </summary>
    void MasterSwitchPrepareChanged(object name, PrepareEventArgs value)
    {
        //Send input and output statuses

        SetOutputValidity(value.OutputValid);
        SetInputValidity(value.InputValid);
    }

    void MasterSwitchDisplayChanged(object name, ValueEventArgs value)
    {
        LedValueEventArgs led = value as LedValueEventArgs;
        if (led != null)
        {
            m_standAloneStatus = led.LedStatus;
            UpdateDisplays();
        }
    }
    void MasterSetupSwitchDisplayChanged(object name, ValueEventArgs value)
    {
        LedValueEventArgs led = value as LedValueEventArgs;
        if (led != null)
        {
            m_groupingStatus = led.LedStatus;
            UpdateDisplays();
        }
    }

    private void UpdateDisplays()
    {
        // A lit setup status takes priority. For example, grouping On with stand-alone Off shows
        // On, while grouping Off or NotSet falls back to the stand-alone status.
        if (m_groupingStatus != LedStatus.Off && m_groupingStatus != LedStatus.NotSet)
            SendToDisplays(m_groupingStatus.ToLedValueEventArgs());
        else
            SendToDisplays(m_standAloneStatus.ToLedValueEventArgs());
    }

    protected override void Input(ValueEventArgs value)
    {
        if (!(value is SwitchValueEventArgs))
            return;

        // Once the setup control has reported any status, even Off, presses go to it; until then
        // they go to the master control. The display rule treats Off differently.
        if (m_groupingStatus != LedStatus.NotSet)
            m_receiveFilter.Send(value);
        else
            m_txFilter.Send(value);
    }

}
