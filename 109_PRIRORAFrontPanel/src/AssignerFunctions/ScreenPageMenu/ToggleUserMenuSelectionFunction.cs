/*
 * A switch-style assigner function keeps an on/off state for one enum value and pairs it with a
 * private control assigned per console to "ScreenPageMenuHistory". Switch input changes the state,
 * updates the LED and sends either the selected or the reset enum value through that control.
 * Values displayed back on the control set the state again by comparing them with the selected
 * value, so the LED follows whatever value arrives there.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.FrontPanel.AssignerFunctions.ScreenPageMenu
{
  internal static class ToggleUserMenuSelectionFunctionTrace
  {
    public static SeverityTraceSource Trace { get; } = new SeverityTraceSource("ToggleUserMenuSelectionFunction");
  }

  public class ToggleUserMenuSelectionFunction<TEnum>: AssignerFunction
    where TEnum : struct, System.Enum
  {
    private bool m_currentState;
    private readonly TEnum m_enumValue;
    private readonly TEnum m_resetValue;
    /// <summary>
    /// Owned by this function; its Display calls back into ProcessControlDisplayValue, closing the
    /// loop between the assignment and the LED.
    /// </summary>
    private readonly ToggleUserMenuSelectionControl<TEnum> m_historyControl;

    public ToggleUserMenuSelectionFunction(string name, AssignerRegularity regularity,
                                           int regular, int index, TEnum enumValue, TEnum resetValue, string[] legends = null, bool initialState = false) 
      : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid,
            OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Orange, true)
    {
      if (legends != null)
      {
        AddLegends(legends);
      }

      m_currentState = initialState;
      m_enumValue = enumValue;
      m_resetValue = resetValue;

      // The control gets a reference to this instance before it is assigned, so any value
      // displayed on it can reach ProcessControlDisplayValue.
      m_historyControl = new ToggleUserMenuSelectionControl<TEnum>(name + "Control", regularity, regular, index, this);

      Assigner.TheAssigner.AssignByName(m_historyControl.Id, "ScreenPageMenuHistory", AssignerRegularity.PerConsole, 0,
        0);

      // Shows initialState on the LED before any input arrives.
      UpdateDisplays();
    }

    private void UpdateDisplays()
    {
      SendToDisplays(m_currentState ? LedValueEventArgs.On : LedValueEventArgs.Off);
    }

    protected override void Input(ValueEventArgs e)
    {
      if (e is SwitchValueEventArgs eventArgs)
      {
        var dirty = false;
        // On flips the latched state, while Press and Release give momentary behaviour. Any other
        // switch value leaves the state alone and sends nothing.
        if (eventArgs.SwitchValue == SwitchEventType.On)
        {
          m_currentState = !m_currentState;
          dirty = true;
        }
        else if (eventArgs.SwitchValue == SwitchEventType.Press)
        {
          m_currentState = true;
          dirty = true;
        }
        else if (eventArgs.SwitchValue == SwitchEventType.Release)
        {
          m_currentState = false;
          dirty = true;
        }

        if (dirty)
        {
          UpdateDisplays();
          // For example, if On flips the state to true, m_enumValue is sent; if it flips to false,
          // m_resetValue is sent.
          m_historyControl.Send(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(m_currentState ? m_enumValue : m_resetValue));
        }
      }
    }
    internal void ProcessControlDisplayValue(TEnum enumValueReceived)
    {
      // True only for an exact match, so the reset value or any other enum value turns the LED
      // off.
      m_currentState = EqualityComparer<TEnum>.Default.Equals(m_enumValue, enumValueReceived);
      UpdateDisplays();
    }
  }

  internal class ToggleUserMenuSelectionControl<TConEnum>: AssignerControl where TConEnum : struct, System.Enum
  {
    private readonly ToggleUserMenuSelectionFunction<TConEnum> m_adaptor;

    public ToggleUserMenuSelectionControl(string name, AssignerRegularity regularity,
      int regular, int index, ToggleUserMenuSelectionFunction<TConEnum> adaptor)
      : base(name, regularity, regular, index)
    {
      m_adaptor = adaptor;
    }
      
    public override void Display(ValueEventArgs e)
    {
      if (e is EnumValueEventArgs<TConEnum> controlValue)
      {
        m_adaptor.ProcessControlDisplayValue(controlValue.EnumValue);
      }
      else
      {
        // A value of the wrong type is logged as an error and leaves the state unchanged.
        ToggleUserMenuSelectionFunctionTrace.Trace.TraceEvent(TraceEventType.Error, 0,
          "ToggleUserMenuSelectionControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
          e.GetType(), typeof(EnumValueEventArgs<TConEnum>));
      }
    }
    /// <summary>
    /// Intentionally empty because the control has nothing to prepare.
    /// </summary>
    public override void Prepare(PrepareEventArgs e)
    {
    }
  }
}
