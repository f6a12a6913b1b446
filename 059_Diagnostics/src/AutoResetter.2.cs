/*
 * Periodically calls Reset() on an IResettable through a repeating System.Timers.Timer whose
 * period is Timeout, and reports how long remains until the next call. The Enabled setter starts
 * or stops the timer and hooks or unhooks its Elapsed handler. m_lastReset records when the
 * current period began, so TimeRemaining can be worked out from it. Each tick runs DoReset, which
 * calls Reset() on the held object and starts a new period. Dispose disables the timer and drops
 * the object.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Timers;
using JetBrains.Annotations;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
   /// <summary>Calls Reset() on an object after time interval. Only Reset() is called 
   ///  - it does not call Dispose().
   /// </summary>
   internal sealed class AutoResetter : IDisposable
   {
      /// <summary>
      /// Set to null by Dispose; DoReset copies it to a local and skips the call when it is null.
      /// </summary>
      private IResettable m_resettable;
      private readonly System.Timers.Timer m_timer;
      private bool m_enabled;
      public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
      private TimeSpan m_timeout = DefaultTimeout;

      private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("AutoResetter");

      public AutoResetter([NotNull] IResettable resettable)
      {
         m_resettable = resettable;
         // AutoReset true makes the timer fire every interval rather than once; it stays stopped
         // until Enabled is set to true.
         m_timer = new System.Timers.Timer(m_timeout.TotalMilliseconds)
         {
            AutoReset = true
         };
      }

      public bool Enabled
      {
         get { return m_enabled; }
         set
         {
            // Setting the current value does nothing, so Elapsed is never subscribed twice.
            if(this.m_enabled == value)
               return;
            
            this.m_enabled = value;

            if(this.m_enabled)
            {
               if(!this.m_timer.Enabled)
               {
                  this.m_timer.Elapsed += Timer_Elapsed;
                  this.m_timer.Start();
                  m_lastReset = System.DateTime.Now;
               }
            }
            else if(this.m_timer.Enabled)
            {
               this.m_timer.Elapsed -= Timer_Elapsed;
               this.m_timer.Stop();
               m_lastReset = null;
            }
         }
      }

      /// <summary>Gets or sets the timeout. Defaults to 30s.</summary>
      public TimeSpan Timeout
      {
         get { return m_timeout; }
         set
         {
            if(this.m_timeout == value)
               return;
            
            this.m_timeout = value;
            // Changing Interval on a running System.Timers.Timer restarts its count, so
            // m_lastReset is moved to now while running.
            this.m_timer.Interval = this.m_timeout.TotalMilliseconds;
            if(this.m_timer.Enabled)
               m_lastReset = System.DateTime.Now;
         }
      }

      /// <summary>Gets the time remaining, or, if disabled, null</summary>
      public TimeSpan? TimeRemaining
      {
         get
         {
            if(!Enabled)
               return null;

            var start = this.m_lastReset;

            if(!start.HasValue)
               return null;

            // For example, with a 30 s timeout and the last reset 12 s ago, this returns 18 s.
            return m_timeout - (System.DateTime.Now - start.Value);
         }
      }

      private System.DateTime? m_lastReset;

      private void DoReset()
      {
         var resettable = this.m_resettable;

         if(resettable != null)
            resettable.Reset();

         // Starts a new period for TimeRemaining, matching the timer's automatic restart after
         // each tick.
         this.m_lastReset = System.DateTime.Now;
      }

      private void Timer_Elapsed(object sender, ElapsedEventArgs e)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("Timer_Elapsed");
            DoReset();
         }
         catch(Exception ex)
         {
            ((TraceSource)s_traceSource).TraceEvent(TraceEventType.Error, 0,
                                     "Timer_Elapsed failed with {0}", ex);
            // The error is always traced; it is rethrown only when ProcessUtil is set so that
            // unhandled exceptions terminate the process.
            if(ProcessUtil.UnhandledExceptionsTerminateProcess)
               throw;
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      public void Dispose()
      {
         Dispose(true);
      }

      private void Dispose(bool disposing)
      {
         if(disposing)
         {
            // Disabling first unhooks Elapsed and stops the timer before it is disposed; clearing
            // m_resettable makes a tick already in progress skip Reset().
            this.Enabled = false;
            this.m_resettable = null;
            this.m_timer.Dispose();
         }
      }
   }
}
