/*
 * Tracks which ImageEditor is the selected fader path and mirrors it to a control assigned by name
 * to "MasterFaderPath". Editors are created lazily by CloseDomain, one per regularity and regular,
 * and each is wired to UpdateFromFunction so a local selection moves the current editor and sends
 * its pair out. Values arriving on the control go to DisplayChanged, which force-selects the
 * matching editor, creating it when missing, and deselects the previous one. IndividualEddie1
 * means no selection.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  /// <summary>
  /// A class for accessing Preset Recall functions.
  /// </summary>
  /// 
  public class TeltanexTree : PRIRORA.UtilsLib.Singleton<TeltanexTree>
  {
    #region Public Constructors

    public TeltanexTree()
    {
      m_pathBlockCtrl = new AutoEventAssignerControl("MasterFaderPathBlockCtrl",
        AssignerRegularity.Control, 0, 0);

      m_pathBlockCtrl.DisplayChanged += DisplayChanged;
      m_pathBlockCtrl.PrepareChanged += OnPrepareChanged;

      Assigner.TheAssigner.AssignByName(m_pathBlockCtrl, "MasterFaderPath", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Screen);
    }
    #endregion Public Constructors

    #region Private Events

    private static readonly PRIRORA.Severity.SeverityTraceSource ms_trace =
      new PRIRORA.Severity.SeverityTraceSource("MasterFaderPathBlock", true);

    #endregion Private Events

    #region Private Methods

    /// <summary>
    /// Re-sends the current pair on a prepare change; with no selection nothing is sent.
    /// </summary>
    private void OnPrepareChanged(object arg1, PrepareEventArgs arg2)
    {
      if (m_selectedPathBlock != null)
        m_pathBlockCtrl.Send(new RegularityRegularValueEventArgs(m_selectedPathBlock.Regularity, m_selectedPathBlock.Regular));
    }

    #endregion Private Methods
    #region Private Methods

    private void DisplayChanged(object sender, ValueEventArgs values)
    {
      var v = values as RegularityRegularValueEventArgs;
      if (v == null)
        return;

      if (v.Regularity == AssignerRegularity.IndividualEddie1)
      {
        if (m_selectedPathBlock != null)
        {
          m_selectedPathBlock.ListDialog = false;
          m_selectedPathBlock = null;
        }
      }
      else
      {
        // With forceSelect, CloseDomain creates the editor if needed and sets it selected, so sel
        // is never null and is selected before the previous one is cleared below.
        ImageEditor sel = CloseDomain(v.Regularity, v.Regular, true);
        if (m_selectedPathBlock != sel)
        {
          if (m_selectedPathBlock != null)
            m_selectedPathBlock.ListDialog = false;

          m_selectedPathBlock = sel;
        }
      }
    }

    /// <summary>
    /// Handler attached to each editor's messageMap. With send true it makes the editor current,
    /// clears the previous one and sends its pair; with send false nothing changes. It returns true
    /// in both cases.
    /// </summary>
    private bool UpdateFromFunction(ImageEditor selectable, bool send)
    {
      if (send)
      {
        if (m_selectedPathBlock != selectable)
        {
          if (m_selectedPathBlock != null)
            m_selectedPathBlock.ListDialog = false;
          m_selectedPathBlock = selectable;
        }

        m_pathBlockCtrl.Send(new RegularityRegularValueEventArgs(selectable.Regularity, selectable.Regular));
      }

      return true;
    }

    #endregion Private Methods
    #region Public Methods

    public ImageEditor CloseDomain(AssignerRegularity regularity, int regular, bool forceSelect = false)
    {
      var key = new System.Tuple<AssignerRegularity, int>(regularity, regular);
      if (!m_selectors.ContainsKey(key))
      {
        // forceSelect reaches the constructor only when the editor is first created; later calls
        // rely on the ListDialog set below.
        var temp = new ImageEditor("MasterFaderPath()", regular, regularity, 0, forceSelect, true, LedColourType.NotAssigned);
        // Subscribed once per editor, at creation, since later calls find the key and skip this
        // block.
        temp.messageMap += UpdateFromFunction;
        m_selectors.Add(key, temp);
      }

      // Applied on every forced call, including calls for an editor that already existed.
      if (forceSelect)
        m_selectors[key].ListDialog = true;

      return m_selectors[key];
    }
    #endregion Public Methods
    #region Private Fields

    private readonly AutoEventAssignerControl m_pathBlockCtrl;
    private ImageEditor m_selectedPathBlock;
    private readonly System.Collections.Generic.Dictionary<System.Tuple<AssignerRegularity, int>, ImageEditor> m_selectors =
      new System.Collections.Generic.Dictionary<System.Tuple<AssignerRegularity, int>, ImageEditor>();
    #endregion Private Fields
  }
}
