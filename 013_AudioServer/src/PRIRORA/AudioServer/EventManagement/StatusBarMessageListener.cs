using System;
using System.Threading;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioServer.EventManagement
{
   public class StatusBarMessageListener : Singleton<StatusBarMessageListener>
   {
      #region Private

      private static readonly SeverityTraceSource trace = new SeverityTraceSource("StatusBarMessageListener");

      /// <summary>
      /// Watches status-bar messages. Error and debug-error messages pulse the status LED for about
      /// 100 ms on a pool thread.
      /// </summary>
      private class ToolbarService : AssignerFunction
      {
         /// <summary>
         /// Static, so every instance shares one count. Overlapping pulses keep the LED lit until
         /// the last one ends.
         /// </summary>
         private static int activeMessages;
         private static readonly object ledLock = new object();
         private readonly AssignerFunction statusAssignerFunction;

         public ToolbarService(FunctionId assignerFunctionId, AssignerFunction statusAssignerFunction)
            : base(assignerFunctionId, DisplayAs.DisplayAsStatusBar, null, InputValidity.InputValid, OutputValidity.OutputValid)
         {
            this.statusAssignerFunction = statusAssignerFunction;
         }

         protected override void Input(ValueEventArgs e)
         {
            MsgValueEventArgs msgArgs = e as MsgValueEventArgs;
            if (msgArgs != null)
            {
               // Pulse Status if it's an error
               if ((msgArgs.MsgValue is ErrorMsgEventArgs || msgArgs.MsgValue is DebugErrorMsgEventArgs) && statusAssignerFunction != null)
               {
                  ThreadPool.QueueUserWorkItem(new WaitCallback(LatchLed));
               }
            }
         }

         // Turn on LED, but if multiple messages come in let the latest instance clear the LED
         private void LatchLed(object state)
         {
            try
            {
               ThreadManager.AddAndSetDebugName("PulseStatusMessageOutput");
               // The zero check, the send and the increment run under one lock, so they cannot
               // interleave with another pulse turning the LED off.
               lock (ledLock)
               {
                  if (activeMessages == 0)
                  {
                     statusAssignerFunction.SendToDisplays(LedValueEventArgs.On);
                  }
                  Interlocked.Increment(ref activeMessages);
               }

               // Leave it on while further pulses are being sent
               Thread.Sleep(100);
               lock (ledLock)
               {
                  // Only the thread that brings the count back to zero turns the LED off. If a new
                  // pulse starts in between, the LED stays lit.
                  if (Interlocked.Decrement(ref activeMessages) == 0) // No more messages since we last reset
                  {
                     statusAssignerFunction.SendToDisplays(LedValueEventArgs.Off);
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Error pulsing status message function: {0}", ex);
               if (ProcessUtil.UnhandledExceptionsTerminateProcess)
               {
                  // This rethrows on a pool thread only when unhandled exceptions are configured
                  // to end the process. Otherwise the error is logged and swallowed.
                  throw;
               }
            }
            finally
            {
               ThreadManager.ClearDebugName();
            }
         }
      }

      #endregion

      #region Constructor

      public StatusBarMessageListener()
      {
      }

      #endregion

      #region Public Methods

      public void Init()
      {
         // Create the hidden assigner function to display when an error message appears in the status bar
         ReadonlyLedAssignerFunction statusMessageLed = new ReadonlyLedAssignerFunction(new FunctionId("StatusBarListenerOutput", AssignerRegularity.PerConsole, 0, 0), LedStatus.Off);
         // The instance is not stored. The constructor is assumed to register it with the
         // assigner, and that registration keeps it in use.
         new ToolbarService(new FunctionId("StatusBarListener", AssignerRegularity.PerConsole, 0, 0), statusMessageLed);
      }

      #endregion
   }
}
