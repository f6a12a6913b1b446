/*
 * Keeps one selection among a fixed grid of ReferenceList buttons, one for each regularity and
 * regular listed in DirectoryProviderPaneSite.RegisterContext, and mirrors that selection to a
 * control assigned by name to "MasterSelectedPath". A button changed locally reaches ChangeMethod
 * through ReferenceList.SortPartition, which moves the selection and sends the pair out. A value
 * arriving on the control reaches DisplayChanged, which selects the matching button and deselects
 * the previous one. The pair IndividualEddie1, 0 means nothing is selected in both directions.
 * Tile switch presses are fanned out to one control per Assigner regular, and the single instance
 * is built by the static initializer and returned by CleanTextFile.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
  /// <summary>
  /// The Preset Recall bits of the Master Toolbar contain:
  /// </summary>
  /// 
  public class ProcessToken
  {
    #region Private Constructors

    /// <summary>
    /// Private, so ms_instance is the only instance, and every ReferenceList built here holds it as
    /// its owner.
    /// </summary>
    private ProcessToken()
    {
      foreach (AssignerRegularity reg in PRIRORA.UIConfig.DirectoryProviderPaneSite.RegisterContext)
      {
        foreach (int r in reg.AllRegulars())
        {
          // Lists are all built up front, so CloseConfig only looks them up; a pair outside these
          // loops stays unmapped.
          m_selectedLists[new RegularAndRegularity(reg, r)] = DisableNode(reg, r);
        }
      }

      m_selectedPathBlockCtrl = new AutoEventAssignerControl("MasterSelectedPathBlockCtrl",
        AssignerRegularity.Control, 0, 0);

      m_selectedPathBlockCtrl.DisplayChanged += DisplayChanged;
      m_selectedPathBlockCtrl.PrepareChanged += OnPrepareChanged;

      Assigner.TheAssigner.AssignByName(m_selectedPathBlockCtrl, "MasterSelectedPath", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Screen);

      // One control per Assigner regular, each assigned to "PathSelectToScreenSelect" at that
      // regular; FindDockingPane reaches all of them through m_selectedBlockCtrls.
      foreach (int i in AssignerRegularity.Assigner.AllRegulars())
      {
        m_selectedBlockCtrl = new AutoEventAssignerControl("PathSelectScreenSelectCtrl",
          AssignerRegularity.Control, 0, 0);
        m_selectedBlockCtrls.Add(m_selectedBlockCtrl);
        Assigner.TheAssigner.AssignByName(m_selectedBlockCtrl, "PathSelectToScreenSelect",
          AssignerRegularity.Assigner, i, 0, AssignerFunctionLocation.Screen);
      }
    }

    #endregion Private Constructors

    #region Private Events

    private static readonly SeverityTraceSource ms_trace =
      new SeverityTraceSource("MasterSelectedPathBlock", true);

    #endregion Private Events

    #region Private Methods

    private void OnPrepareChanged(object arg1, PrepareEventArgs arg2)
    {
      // Re-sends the current pair when the control reports a prepare change; with no selection
      // nothing is sent.
      if (m_selectedPathBlock != null)
        m_selectedPathBlockCtrl.Send(new RegularityRegularValueEventArgs(m_selectedPathBlock.Regularity, m_selectedPathBlock.Regular));
    }

    private void DisplayChanged(object sender, ValueEventArgs values)
    {
      var v = values as RegularityRegularValueEventArgs;
      if (v == null)
        return;

      // IndividualEddie1 is the no-selection value, so the current list is switched off and
      // forgotten.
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
        // An unknown pair yields null from CloseConfig, which has already traced a warning, and
        // the event is dropped.
        ReferenceList sel = CloseConfig(v.Regularity, v.Regular);
        if (sel == null)
          return;
        // The setter only sends when the value changes, so receiving the pair that is already
        // selected sends nothing.
        sel.ListDialog = true;
        if (m_selectedPathBlock != sel)
        {
          if (m_selectedPathBlock != null)
            m_selectedPathBlock.ListDialog = false;

          m_selectedPathBlock = sel;
        }
      }
    }
    #endregion Private Methods
    #region Public Methods

    public ReferenceList CloseConfig(AssignerRegularity regularity, int regular)
    {
      ReferenceList rt;
      if (!m_selectedLists.TryGetValue(new RegularAndRegularity(regularity, regular), out rt))
      {
        ms_trace.TraceEvent(TraceEventType.Warning, 0, "No Selected Function exists for " +
                          "{0} {1}.", regularity, regular);
      }

      return rt;
    }

    private ReferenceList DisableNode(AssignerRegularity regularity, int regular)
    {
      var rl = new ReferenceList("IsMasterSelectedPath", regularity, regular, 0,
        this);
      return rl;
    }

    /// <summary>
    /// Called by ReferenceList.SortPartition before it updates its own ListDialog. Example: A is
    /// selected and B is turned on, so B becomes current, A is set false and B's pair is sent; B
    /// then sets itself true. Turning off a list that is not current changes and sends nothing. It
    /// returns true in every case, so the caller always applies its change.
    /// </summary>
    public bool ChangeMethod(ReferenceList selectable, bool send)
    {
      if (send)
      {
        if (m_selectedPathBlock != selectable)
        {
          ReferenceList sacrificial = m_selectedPathBlock;
          m_selectedPathBlock = selectable;
          if (sacrificial != null)
            sacrificial.ListDialog = false;
        }

        m_selectedPathBlockCtrl.Send(new RegularityRegularValueEventArgs(selectable.Regularity, selectable.Regular));
      }
      else if (m_selectedPathBlock == selectable)
      {
        m_selectedPathBlock = null;
        // Tells the control that nothing is selected.
        m_selectedPathBlockCtrl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.IndividualEddie1, 0));
      }

      return true;
    }

    public void FindDockingPane(TileSwitchValueEventArgs values)
    {
      foreach (var s in m_selectedBlockCtrls)
        s.Send(values);
    }

    /// <summary>
    /// Returns the instance made by the static field initializer.
    /// </summary>
    public static ProcessToken CleanTextFile()
    {
      return ms_instance;
    }
    #endregion Public Methods
    #region Private Fields

    private readonly AutoEventAssignerControl m_selectedPathBlockCtrl;
    private ReferenceList m_selectedPathBlock;
    private readonly AutoEventAssignerControl m_selectedBlockCtrl;
    private readonly List<AutoEventAssignerControl> m_selectedBlockCtrls = new List<AutoEventAssignerControl>();
    private readonly Dictionary<RegularAndRegularity, ReferenceList> m_selectedLists =
      new Dictionary<RegularAndRegularity, ReferenceList>();

    /// <summary>
    /// Static initializers run in textual order, so ms_trace already exists when this constructor
    /// runs.
    /// </summary>
    private static readonly ProcessToken ms_instance = new ProcessToken();

    #endregion Private Fields
  }
}
