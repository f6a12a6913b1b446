using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Threading.Tasks;

namespace USBTiles
{
  /// <summary>
  /// Handles the settings of the calibrate faders switch
  /// </summary>
  internal class CalibrateFadersSwitchFunction : BoolGenericFunction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CalibrateFadersSwitchFunction"/> class.
    /// </summary>
    /// <param name="parentUri">Network URI of this object</param>
    /// <param name="assigner">The Assigner associated with this function</param>
    /// <param name="hardwareId">Linked hardware ID (so updates are sent to the correct hardware)</param>
    /// <param name="assignableNumber">The number of the Assignable on the linked hardware that this is to be applied to</param>
    /// <param name="tileManager">The TileManager instance this Switch is controlling</param>
    public CalibrateFadersSwitchFunction(string parentUri, AssignerRegularity assigner, int hardwareId, int assignableNumber, TileManager tileManager)
        : base(BoolValueEventArgs.False, false)
    {
      // The single label is the text the assigner shows for this switch; this function has no
      // storage and no grouping.
      SetFunctions(new SwitchGenericAssignerFunction(parentUri, assigner, hardwareId, assignableNumber, new string[] { "Cal", }, this),
          new NoGenericStorage(this),
          new NoGenericGrouping(this));
      this.tileManager = tileManager;
    }

    /// <summary>
    /// Logger
    /// </summary>
    private static readonly SeverityTraceSource parentLog = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

    /// <summary>
    /// Update the hardware with the parameters stored in the Function object
    /// </summary>
    protected override void UpdateHardware()
    {
      // The status message and log entry are issued on every press, including presses ignored
      // while a calibration is running.
      StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.SHORT));
      parentLog.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
      // Presses that arrive while a calibration is still running find this false and start nothing
      // new.
      if (updateEnabled == true)
      {
        // Toggle this Switch
        updateEnabled = false;

        // Tell Tile Manager to do a fader calibrate
        Task.Run(new System.Action(RequestCalibration));
      }
    }

    private void RequestCalibration()
    {
      // This runs on a pool thread, so any exception is caught and logged here instead of going
      // unobserved.
      try
      {
        // The debug name is set for this worker thread and cleared in the finally block, so it is
        // removed even when calibration throws.
        ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
        tileManager.CalibrateFaders();

        // We will be requesting a redetect, and resetting this switch to its off state, but we cannot
        // send state information from inside UpdateHardware.  So we request a redetection so the
        // tiles get resent their state.
        PriroraDeviceDetector.PromptRedetection();

        // Presses are accepted again once calibration has returned and the redetection
        // request has been made, or once either has failed.
        updateEnabled = true;
      }
      catch (System.Exception ex)
      {
        parentLog.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
        updateEnabled = true;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Instance of the tile manager
    /// </summary>
    private readonly TileManager tileManager;

    /// <summary>
    /// Set false to prevent updates to the hardware (between the time the switch is toggled and we can ask the tile manager for a Cal)
    /// </summary>
    private bool updateEnabled = true;
  }
}
