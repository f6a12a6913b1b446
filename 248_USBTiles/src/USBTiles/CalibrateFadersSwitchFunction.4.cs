/*
 * Turns a switch press into a fader calibration that runs off the calling thread. The constructor
 * sets up a switch assigner labelled "Cal" with no storage or grouping, and keeps the tile
 * manager. Each time the base class calls UpdateHardware, a status message and a trace entry are
 * sent, but a background task starts only while OkToRun is true. That task calibrates through the
 * tile manager, asks for FTDI device redetection, then sets OkToRun back to true.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;

namespace USBTiles
{
   internal class CalibrateFadersSwitchFunction : BoolGenericFunction
   {
      private static readonly SeverityTraceSource ts =
         new SeverityTraceSource(nameof(CalibrateFadersSwitchFunction), System.Diagnostics.SourceLevels.Information);

      private readonly TileManager tileMan;

      /// <summary>
      /// Cleared before a task starts and set again when it ends; a press while it is false only
      /// sends the message and the trace entry.
      /// </summary>
      private bool OkToRun = true;

      public CalibrateFadersSwitchFunction(string mHandle,
                                           PRIRORA.NetworkTypes.AssignerRegularity active,
                                           int mStoreLength,
                                           int mID,
                                           TileManager tileManager)
         : base(PRIRORA.NetworkTypes.BoolValueEventArgs.False, false)
      {
         // The assigner, storage and grouping parts go to the base through SetFunctions, and the
         // base value starts at BoolValueEventArgs.False.
         SetFunctions(new SwitchGenericAssignerFunction(mHandle, active, mStoreLength, mID,
                                                        new[] { "Cal" }, this),
                      new NoGenericStorage(this),
                      new NoGenericGrouping(this));
         tileMan = tileManager;
      }

      protected override void UpdateHardware()
      {
         StatusBar.SendMessage(
            new PRIRORA.NetworkTypes.DebugMsgEventArgs("Calibrating faders.",
                                                   PRIRORA.NetworkTypes.MsgAssignerArgs
                                                     .StatusMessageDuration.Short));
         ts.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                       "User requested fader calibration");

         if (OkToRun)
         {
            OkToRun = false;
            System.Threading.Tasks.Task.Run(new System.Action(LongCalibrationTask));
         }
      }

      private void LongCalibrationTask()
      {
         try
         {
            PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName(nameof(CalibrateFadersSwitchFunction));
            tileMan.CalibrateFaders();
            PRIRORA.FtdiComms.FtdiDeviceDetection.PromptRedetection();
            // This is set again once calibration and redetection have returned, or in the catch
            // below if either throws, so no second run can start before then.
            OkToRun = true;
         }
         catch (System.Exception ex)
         {
            // The error is traced, not rethrown, because nothing awaits the task and the flag must
            // still be restored.
            ts.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
            OkToRun = true;
         }
         finally
         {
            PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
         }
      }
   }
}
