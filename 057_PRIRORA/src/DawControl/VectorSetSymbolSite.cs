/*
 * Rate-limits integer deltas for one channel before passing them to a callback. IncreaseSolution
 * forwards a value straight away when at least maxDelayMs has passed since the last send.
 * Otherwise it stores the value and arms a one-shot timer for the time that remains. Deltas that
 * arrive while a value is stored are added to it. DelayedSendCallback takes and clears that sum
 * under pendingLock, then forwards it outside the lock. Both send paths update lastSendTicks under
 * pendingLock.
 */
using PRIRORA.DawControl;
using PRIRORA.MidiUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;

namespace DawControl {
   /// <summary>
   /// Accumulates integer deltas for a channel and delays sending them so that
   /// sends happen no more often than the configured minimum interval.
   /// </summary>
   class VectorSetSymbolSite : IDisposable {

      private static readonly SeverityTraceSource tSource =
        new SeverityTraceSource("DeltaAccumulatorAndDelayedSender", SourceLevels.Warning);

      public delegate void TextFileHelperSymbolSite(int channel, IntDawControlValue value);

      private readonly int channel;

      /// <summary>
      /// Minimum spacing, in milliseconds, between sends. It is also the longest time a stored
      /// delta waits before the timer fires.
      /// </summary>
      private readonly int maxDelayMs;

      /// <summary>
      /// A pending value is held in this if an delay is pending.
      /// </summary>
      private int? pending;

      private readonly object pendingLock = new object();

      /// <summary>
      /// Holds Environment.TickCount at the most recent send. It starts at 0, so the first call
      /// measures its elapsed time from tick zero.
      /// </summary>
      private int lastSendTicks;

      /// <summary>
      /// This timer is running if an input is pending.
      /// </summary>
      private readonly Timer delayedSendCallback;

      private readonly TextFileHelperSymbolSite actionOnValidatedValue;

      public VectorSetSymbolSite(int channel, int maxDelayMs, TextFileHelperSymbolSite actionOnValidatedValue) {
         this.channel = channel;
         this.maxDelayMs = maxDelayMs;
         this.actionOnValidatedValue = actionOnValidatedValue;

         // The timer starts disarmed, with an infinite due time and no period. Only
         // IncreaseSolution arms it, one shot at a time.
         delayedSendCallback = new Timer(this.DelayedSendCallback, null, Timeout.Infinite, Timeout.Infinite);
      }



      public void IncreaseSolution(DawControlValue value) {
         if (value is IntDawControlValue) {
            IntDawControlValue intVal = (IntDawControlValue)value;
            bool sendImmediately = false;
            lock (pendingLock) {
               // Wrapping unsigned subtraction keeps the elapsed time right across TickCount
               // overflow. For example, a last send at int.MaxValue - 5 and a current tick of
               // int.MinValue + 4 give 10.
               uint sinceLastAction = unchecked((uint)(Environment.TickCount - lastSendTicks));

               // A stored value means the timer is already armed, so this delta is only summed and
               // is sent when the timer fires.
               if (pending != null) {
                  pending += intVal.Value;
                  tSource.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Adding delta {1} to give accumulated {2}",
                     channel, intVal.Value, pending);
               } else {
                  // Example: with maxDelayMs 100 and a send 30 ms ago, the delta is stored and the
                  // timer fires in 70 ms.
                  if (sinceLastAction < maxDelayMs) {
                     pending = intVal.Value;
                     int nextCheckMs = maxDelayMs - (int)sinceLastAction;
                     delayedSendCallback.Change(nextCheckMs, Timeout.Infinite); // this is now running... 
                     tSource.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Storing delta {1}",
                        channel, pending);
                  } else {
                     sendImmediately = true;
                     lastSendTicks = Environment.TickCount;
                     tSource.TraceEvent(TraceEventType.Verbose, "Delayed send not required for chan {0}, sending {1} inline.", channel, intVal);
                  }
               }
            }

            // The callback runs outside the lock, so it never executes while pendingLock is held.
            if (sendImmediately) {
               actionOnValidatedValue(channel, intVal);
            }


         } else {
            tSource.TraceEvent(TraceEventType.Error, "DelayedSendIfRequired given invalid value {0} of type {1}", value, value.GetType());
         }
      }

      /// <summary>
      /// Event handler called after the timeout. Sends a pending value and stops the timer. If no pending value,
      /// writes an error to the logs and nothing else.
      /// </summary>
      /// <param name="state">unused</param>
      private void DelayedSendCallback(Object state) {
         try {
            ThreadManager.AddAndSetDebugName("DeltaAccumulatorAndDelayedSenderCallback");
            int? pendingCpy = null;
            lock (pendingLock) {
               if (pending != null) {
                  // A sum of zero, such as +3 followed by -3, is cleared without a send, and
                  // lastSendTicks is left unchanged.
                  if (pending != 0) {
                     pendingCpy = pending;
                     lastSendTicks = Environment.TickCount;
                  }
                  pending = null;
               } else {
                  tSource.TraceEvent(TraceEventType.Error, "DelayedSendCallback trigged but there's no delta to send");
               }
            }


            if (pendingCpy != null) {
               tSource.TraceEvent(TraceEventType.Verbose, "Delayed send callback for chan {0} sending {1}.", channel, pendingCpy.Value);
               actionOnValidatedValue(channel, new IntDawControlValue(pendingCpy.Value));
            }
         } catch (Exception ex) {
            tSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in DelayedSendCallback: {0}", ex);
            // The exception is rethrown only when that setting is on. Otherwise it is logged and
            // swallowed on the timer thread.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
               throw;
            }
         } finally {
            ThreadManager.ClearDebugName();
         }
      }

      public void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing) {
         if (disposing) {
            // Only the timer is released here. A delta that is still stored is not sent.
            delayedSendCallback.Dispose();
         }
      }
   }
}
