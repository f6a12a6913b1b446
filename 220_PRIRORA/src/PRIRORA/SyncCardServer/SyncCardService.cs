/*
 * Exposes the WCF operations that sync card clients call over a per-session endpoint, and forwards
 * each one to the shared SyncCardServiceManager singleton after converting the raw Int16 surface
 * id with SurfaceId.TryParse. A session instance holds no state of its own. Subscriptions,
 * callbacks and handlers all live in the manager, so every session reaches the same data. Each
 * operation tags its thread with a debug name and clears it in finally, and it logs exceptions
 * rather than rethrowing them, so no fault goes back to the client. MIDI and GPI input are handed
 * to a thread pool task, while version, subscription, timecode and detection run on the calling
 * thread.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardServer
{
 // # Service Side: SyncCardService
   [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
   public class SyncCardService : KeepAliveService, ISyncCardService
   {
      #region Versions

      /// <summary>
      /// Value reported by SyncCardServiceVersion. That method returns 0 only after logging an
      /// exception, so while this constant is nonzero a client can tell a real version from a
      /// failed call.
      /// </summary>
      const int currentVersion = 2;

      #endregion

      // ============================================================================
      //  Public Members
      // ============================================================================

      #region Constructors

      public SyncCardService()
      { } 

      #endregion

      #region ISyncCardService Operations

      // ----------------------------------------------------------------------------
      //  SyncCardServiceVersion
      // ----------------------------------------------------------------------------
      public Int32 SyncCardServiceVersion()
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.SyncCardServiceVersion");
            return currentVersion;
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"SyncCardServiceVersion: Encountered exception: {unhandledException}");
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
         // Reached only when the try block threw, since the try returns directly. The client then
         // receives 0 instead of a fault.
         return 0;
      }

      // ----------------------------------------------------------------------------
      //  Subscribe
      // ----------------------------------------------------------------------------
      public void Subscribe(Int16 surfaceId)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.Subscribe");
            // A surface id that fails to parse is logged and dropped here. The manager is never
            // called, so no callback channel is stored for this session and the Send methods
            // cannot reach it.
            if (SurfaceId.TryParse(surfaceId, out SurfaceId parsedSurfaceId))
               Singleton<SyncCardServiceManager>.Instance.Subscribe(parsedSurfaceId);
            else
               trace.TraceEvent(TraceEventType.Error, 0, "Subscribe: Failed to parse SurfaceId! Not subscribing...");
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Subscribe: Encountered exception: {0}", unhandledException);
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      // ----------------------------------------------------------------------------
      //  RawMidiDataArrived
      // ----------------------------------------------------------------------------
      public void RawMidiDataArrived(Int16 surfaceId, RawMidiDataEventArgs rawMidiDataEventArgs)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.RawMidiDataArrived");
            // The task is not awaited, so the WCF call returns as soon as the task is queued, and
            // deliveries from consecutive calls may reach the manager in any order. The outer
            // catch only covers queuing the task; exceptions raised while dispatching are caught
            // and logged inside the task.
            Task.Run(() =>
            {
               try
               {
                  // The task may run on a different thread from the request, so it sets and clears
                  // its own debug name independently of the outer finally.
                  ThreadManager.AddAndSetDebugName("SyncCardService.RawMidiDataArrived.Task");
                  // Unlike Subscribe, an id that fails to parse is dropped here without any trace.
                  if (SurfaceId.TryParse(surfaceId, out SurfaceId parsedSurfaceId))
                     Singleton<SyncCardServiceManager>.Instance.RawMidiDataArrived(parsedSurfaceId, rawMidiDataEventArgs);
               }
               catch (Exception unhandledException)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, $"RawMidiDataArrived: Task: Encountered exception {unhandledException}");
               }
               finally
               {
                  ThreadManager.ClearDebugName();
               }
            });
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "RawMidiDataArrived: Encountered exception: {0}", unhandledException);
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      // ----------------------------------------------------------------------------
      //  GpiInputDataArrived
      // ----------------------------------------------------------------------------
      public void GpiInputDataArrived(Int16 surfaceId, GpiInputDataEventArgs gpiInputDataEventArgs)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.GpiInputDataArrived");
            // Dispatched on an unawaited pool task, exactly as in RawMidiDataArrived. Order across
            // calls is not preserved, and dispatch exceptions are logged inside the task.
            Task.Run(() =>
            {
               try
               {
                  ThreadManager.AddAndSetDebugName("SyncCardService.GpiInputDataArrived.Task");
                  if (SurfaceId.TryParse(surfaceId, out SurfaceId parsedSurfaceId))
                     Singleton<SyncCardServiceManager>.Instance.GpiInputDataArrived(parsedSurfaceId, gpiInputDataEventArgs);
               }
               catch (Exception unhandledException)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, $"GpiInputDataArrived: Task: Encountered exception {unhandledException}");
               }
               finally
               {
                  ThreadManager.ClearDebugName();
               }
            });
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "GpiInputDataArrived: Encountered exception: {0}", unhandledException);
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      // ----------------------------------------------------------------------------
      //  TimecodeDataArrived
      // ----------------------------------------------------------------------------
      public void TimecodeDataArrived(Int16 surfaceId, TimecodeDataEventArgs timecodeDataEventArgs)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.TimecodeDataArrived");
            // Timecode is forwarded on the request thread, so the manager call finishes before
            // this method returns. An id that fails to parse is dropped silently.
            if (SurfaceId.TryParse(surfaceId, out SurfaceId parsedSurfaceId))
               Singleton<SyncCardServiceManager>.Instance.TimecodeDataArrived(parsedSurfaceId, timecodeDataEventArgs);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "TimecodeDataArrived: Encountered exception: {0}", unhandledException);
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      // ----------------------------------------------------------------------------
      //  SyncCardDetected
      // ----------------------------------------------------------------------------
      public void SyncCardDetected(Int16 surfaceId)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("SyncCardService.SyncCardDetected");
            // Runs on the request thread like TimecodeDataArrived. Ids that fail to parse, and
            // surfaces with no handler in the manager, are ignored.
            if (SurfaceId.TryParse(surfaceId, out SurfaceId parsedSurfaceId))
               Singleton<SyncCardServiceManager>.Instance.SyncCardDetected(parsedSurfaceId);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "SyncCardDetected: Encountered exception: {0}", unhandledException);
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      #endregion

      // ============================================================================
      //  Private Members
      // ============================================================================

      #region Private Members

      static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(SyncCardService));

      #endregion
   }
}
