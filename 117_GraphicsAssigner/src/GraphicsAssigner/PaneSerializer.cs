#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
  /// <summary>
  /// Holds one selected regularity and regular, sends it to displays and passes it on to registered
  /// selectors.
  /// </summary>
  public class PaneSerializer : AssignerFunction
  {
    #region Private Static Events

    /// <summary>
    /// <see cref="SeverityTraceSource"/> to log events occuring in this Function.
    /// </summary>
    /// 
    private static readonly SeverityTraceSource ms_trace =
      new SeverityTraceSource("BusSelectFunction", true);

    #endregion Private Static Events

    #region Private Static Fields

    /// <summary>
    /// The IndividualEddie1 regular 0 pair stands for "nothing selected" and is accepted even when
    /// not in the regularity list.
    /// </summary>
    private static readonly RegularAndRegularity ms_selectAny = new RegularAndRegularity(AssignerRegularity.IndividualEddie1, 0);

    #endregion Private Static Fields

    #region Public Constructors

    /// <param name="name">
    /// The name of the function.
    /// </param>
    /// 
    public PaneSerializer(
      string label,
      AssignerRegularity regularity,
      int regular, int subid,
      string[] legends,
      AssignerRegularity[] regularities,
      String name = null)
      : base(label, regularity, regular, subid, DisplayAs.Alternate, null, InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.NotAssigned,
        LedColourType.NotAssigned, true)
    {
      AddLegends(legends);

      m_regularities = regularities;
      m_selectedComponent = ms_selectAny;

      // Child resolvers are made only when a name is given; otherwise selection changes only
      // update displays and selectors.
      if (!String.IsNullOrEmpty(name))
      {
        // Create children for the different regularities requested.
        foreach (AssignerRegularity reg in regularities)
        {
          foreach (int r in AssignerRegularityHelper.AllRegulars(reg))
          {
            m_names.Add(new RegularAndRegularity(reg, r),
              new StubResolver(name, reg, r, 0, this));
          }
        }
      }

      // Always reset
      DeleteBookmark(regularities[0], regularities[0].Min());
    }

    #endregion Public Constructors

    #region Public Properties

    public RegularAndRegularity HideBitmap
    {
      get
      {
        return m_selectedComponent;
      }
    }

    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Selects the function given by the <see cref="RegularityRegularValueEventArgs"/> fed into this function.
    /// </summary>
    /// 
    /// <param name="argument">
    /// The <see cref="AssignerRegularity"/> and Regular of the Selected Function.
    /// </param>
    /// 
    protected override void Input(ValueEventArgs argument)
    {
      var v = argument as RegularityRegularValueEventArgs;
      if (v == null)
      {
        ms_trace.TraceEvent(TraceEventType.Warning, 0,
          "Input() received unuspported value {0}.", argument);
        return;
      }

      // Inputs of any other type are logged and ignored, leaving the selection unchanged.
      DeleteBookmark(v.Regularity, v.Regular);
    }

    public void UnregisterVector(DiskQueue arg)
    {
      m_selectorsToClear.Add(arg);
    }

    /// <summary>
    /// Select the Selected Function at the given regularity and Regular and
    /// send the selection out to the displays.
    /// </summary>
    /// 
    /// <param name="regularity">
    /// The <see cref="AssignerRegularity"/> of the Selected Function
    /// </param>
    /// <param name="regular">
    /// The Regular of the Selected Function
    /// </param>
    /// 
    public void DeleteBookmark(AssignerRegularity regularity, int regular)
    {
      if (regularity != AssignerRegularity.IndividualEddie1 &&
          !m_regularities.Contains(regularity))
      {
        ms_trace.TraceEvent(TraceEventType.Warning, 0, "Input received unsupported regularity {0}.", regularity);
        return;
      }

      // Range is checked after the regularity so an unknown regularity is reported as such rather
      // than as a bad regular.
      if (regular < regularity.Min() || regular > regularity.Max())
      {
        ms_trace.TraceEvent(TraceEventType.Warning, 0, "Input received unsupported regular {0} for " +
                           "regularity {1}.", regular, regularity);
        return;
      }

      RegularAndRegularity old = m_selectedComponent;
      RegularAndRegularity n = new RegularAndRegularity(regularity, regular);

      // The new value is stored before displays are told, so handlers reading HideBitmap see the
      // new selection.
      m_selectedComponent = n;

      InvalidateSelection();

      StubResolver child;
      // Both the previous and the new child are refreshed; if they are the same, it is refreshed
      // twice.
      if (m_names.TryGetValue(old, out child))
        child.RemoveDeployment();

      if (m_names.TryGetValue(n, out child))
        child.RemoveDeployment();

      // Selectors are not told of a clear to "nothing selected".
      if (n.Regularity != AssignerRegularity.IndividualEddie1)
      {
        foreach (DiskQueue s in m_selectorsToClear)
          s.SaveStore(n.Regularity, n.Regular);
      }
    }

    private void InvalidateSelection()
    {
      RegularAndRegularity c = m_selectedComponent;
      SendToDisplays(new RegularityRegularValueEventArgs(c.Regularity, c.Regular));
    }

    #endregion Private Methods

    #region Private Fields

    private readonly AssignerRegularity[] m_regularities;
    private RegularAndRegularity m_selectedComponent;
    private readonly Dictionary<RegularAndRegularity, StubResolver> m_names = new Dictionary<RegularAndRegularity, StubResolver>();
    private readonly List<DiskQueue> m_selectorsToClear = new List<DiskQueue>();

    #endregion Private Fields
  }
}
