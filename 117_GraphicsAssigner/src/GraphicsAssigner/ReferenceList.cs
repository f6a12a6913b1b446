/*
 * A two-state select button owned by a ProcessToken. Switch input turns it on, off or over, but
 * the change happens only after the owner accepts it through ChangeMethod, and each actual change
 * sends an on or off LED value to the displays.
 */
#define TRACE

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  /// <summary>
  /// </summary>
  /// <see cref="AssignerFunction"/>
  /// 
  public class ReferenceList : AssignerFunction
  {
    private readonly ProcessToken m_selectedPathBlock;

    public ReferenceList(
      string label, AssignerRegularity regularity,
      int regular, int subid,
      ProcessToken selectedPathBlock,
      bool funcSource = false,
      LedColourType colourType = LedColourType.NotAssigned)
      : base(label,
          regularity, regular, subid,
          DisplayAs.Binary, funcSource ? SelectedValue : UnselectedValue,
          InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.NotAssigned,
          colourType, true)
    {
      m_selectedPathBlock = selectedPathBlock;
      // Starts unselected even when funcSource makes the initial output SelectedValue.
      m_selected = false;

      AddLegends(new[] { "Sel", "Select" });
    }

    #region Protected Static Fields

    protected static readonly LedValueEventArgs SelectedValue =
      new LedValueEventArgs(LedStatus.On, LedColourType.NotAssigned, LedColourType.NotAssigned);
    protected static readonly LedValueEventArgs UnselectedValue = 
      new LedValueEventArgs(LedStatus.Off, LedColourType.NotAssigned, LedColourType.NotAssigned);

    #endregion Protected Static Fields
    #region Protected Methods

    /// <summary>
    /// Handles a function letting the Preset Recall Selected know that it is selected.
    /// </summary>
    /// 
    /// <param name="newVal">
    /// A switch event fed into this function.
    /// </param>
    /// 
    protected override void Input(ValueEventArgs newVal)
    {
      var v = newVal as SwitchValueEventArgs;
      if (v == null)
        return;

      switch (v.SwitchValue)
      {
        case SwitchEventType.Toggle:
          // Toggle flips the current state, On and Off request that state, and any other switch
          // value changes nothing.
          SortPartition(!ListDialog);
          break;

        case SwitchEventType.On:
          SortPartition(true);
          break;

        case SwitchEventType.Off:
          SortPartition(false);
          break;
      }

      // A tile switch is forwarded to the owner after the selection step, whatever that step did.
      if (!(newVal is TileSwitchValueEventArgs))
        return;

      m_selectedPathBlock.FindDockingPane((TileSwitchValueEventArgs) newVal);
    }

    #endregion Protected Methods
    #region Public Methods

    public bool SortPartition(bool selected)
    {
      // Returns false without asking the owner when already in the requested state.
      if (ListDialog == selected)
      {
        return false;
      }

      // The owner first updates its current list and sends the pair; only then is the local state
      // and LED updated. Example: unselected and Toggle arrives, so SortPartition(true) calls
      // ChangeMethod(this, true), which returns true, then ListDialog becomes true and
      // SelectedValue is sent.
      if (m_selectedPathBlock.ChangeMethod(this, selected))
      {
        ListDialog = selected;
        return true;
      }

      return false;
    }

    public bool ListDialog
    {
      get
      {
        return m_selected;
      }
      set
      {
        // Equal values are ignored, so repeated sets do not resend the LED value.
        if (value == m_selected)
          return;

        m_selected = value;
        SendToDisplays(value ? SelectedValue : UnselectedValue);
      }
    }
    #endregion Public Methods
    #region Private Fields

    private bool m_selected;

    #endregion Private Fields
  }
}
