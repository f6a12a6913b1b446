/*
 * A boolean switch function that, when its hardware update fires, logs the request and starts
 * fader calibration followed by a tile search on a background task. The m_triggered flag is
 * cleared when a run starts and set again when the task ends, whether it succeeds or throws. A
 * press that arrives while a run is in progress logs and shows its message but starts no second
 * run.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;

namespace USBTiles
{
  class AddinStackBuilderType : BoolGenericFunction
  {
    #region Fields

    private readonly TileManager m_tileManager;
    /// <summary>
    /// Starts true so the first update can launch a run.
    /// </summary>
    private bool m_triggered = true;

    #endregion

    #region Constructors and Destructors

    public AddinStackBuilderType(string name, AssignerRegularity assignerRegularity, int sendRate, int groupingId,
      TileManager tileManager) : base(BoolValueEventArgs.False)
    {
      // Registers assigner, storage and grouping helpers bound to this instance; storage and
      // grouping are the No* variants.
      SetFunctions(new SwitchGenericAssignerFunction(name, assignerRegularity, sendRate, groupingId, new[] { "Cal" }, this),
          new NoGenericStorage(this), new NoGenericGrouping(this));

      m_tileManager = tileManager;
    }

    #endregion

    #region Private methods

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", true);

    protected override void UpdateHardware()
    {
      StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders."));
      SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

      // The status message and trace above go out on every call, even when this check skips the
      // run.
      if (m_triggered)
      {
        m_triggered = false;
        Task.Factory.StartNew(UpdateControl);
      }
    }

    private void UpdateControl()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");

        // Calibration runs before the search; if it throws, the search is skipped.
        m_tileManager.CalibrateFaders();
        m_tileManager.SearchForTiles();

        // Not reached if calibration or search throws; the catch below then sets it, so later
        // presses can start a new run.
        m_triggered = true;
      }
      catch (Exception ex)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
        // Resetting here keeps a failed run from blocking every later press.
        m_triggered = true;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    #endregion
  }
}
