/*
 * Holds the server-side state behind every SyncCardService session: one SyncCardSubscriberHandler
 * per surface, and the WCF callback channel that each surface registered when it subscribed. Data
 * arriving from service sessions is looked up by surface and raised on that surface's handler. The
 * Send methods go the other way and call the surface's stored callback channel. AddSyncCardHandler
 * must have been called for a surface before its Subscribe arrives, or the subscription is logged
 * as unexpected and no values are resent; data for a surface without a handler is dropped. The
 * constructor also registers console commands that list callbacks, contexts and subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardServer
{
   // # Server Side: SyncCardServiceManager
   public class SyncCardServiceManager : Singleton<SyncCardServiceManager>
   {
      // ============================================================================
      //  Public Members
      // ============================================================================

      #region Constructors

      public SyncCardServiceManager()
      {
         // Registering in the constructor means each instance adds its command level once, as soon
         // as it is created.
         RegisterCommands();
      } 

      #endregion

      #region Subscriber/Surface Operations

      // ----------------------------------------------------------------------------
      //  AddSyncCardHandler
      // ----------------------------------------------------------------------------
      public ISyncCard AddSyncCardHandler(SurfaceId surfaceId)
      {
         // The handler is built outside the lock. Dictionary.Add throws ArgumentException if this
         // surface already has a handler, so each surface can be added only once, and that
         // exception reaches the caller.
         SyncCardSubscriberHandler syncCardSubscriberHandler = new SyncCardSubscriberHandler(surfaceId, this);
         lock (syncCardSubscriberHandlers)
            syncCardSubscriberHandlers.Add(surfaceId, syncCardSubscriberHandler);
         return syncCardSubscriberHandler;
      }

      // ----------------------------------------------------------------------------
      //  FetchSyncCardSubscriberHandler
      // ----------------------------------------------------------------------------
      private SyncCardSubscriberHandler FetchSyncCardSubscriberHandler(SurfaceId surfaceId)
      {
         lock (syncCardSubscriberHandlers)
            if (syncCardSubscriberHandlers.TryGetValue(surfaceId, out var syncCardSubscriberHandler))
               return syncCardSubscriberHandler;
         // Returns null when the surface has no handler. Every caller in this class either checks
         // for null or uses ?. on the result.
         return default;
      }

      #endregion

      #region Service Operations

      // ----------------------------------------------------------------------------
      //  StartSyncCardService
      // ----------------------------------------------------------------------------
      public void StartSyncCardService()
      {
         // Opens the SyncCardService endpoint with one binding from
         // Bindings.MakeSyncCardNetPipeBinding. The PerSessionManagedService object is not kept by
         // this class.
         new PerSessionManagedService(typeof(SyncCardService), typeof(ISyncCardService), new Binding[] { Bindings.MakeSyncCardNetPipeBinding() }).OpenService();
      }

      // ----------------------------------------------------------------------------
      //  Subscribe
      // ----------------------------------------------------------------------------
      internal void Subscribe(SurfaceId surfaceId)
      {
         trace.TraceEvent(TraceEventType.Information, 0, $"Subscribe for {surfaceId}");
         // The context is stored before the handler check. A surface that is reported below as
         // unexpected still gets its callback channel recorded, and the Send methods can reach it.
         operationContextManager.StoreCurrentOperationContext(surfaceId);
         SyncCardSubscriberHandler syncCardSubscriberHandler = FetchSyncCardSubscriberHandler(surfaceId);
         // A repeated Subscribe from the same surface stores the context again and calls
         // ResendValues again.
         if (syncCardSubscriberHandler == null)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"Subscribe: Received a subscription from a surface we're not expecting: {surfaceId}");
         }
         else
            syncCardSubscriberHandler.ResendValues();
      }

      #endregion

      // ============================================================================
      //  Private Members
      // ============================================================================

      #region Private Members

      private readonly OperationContextManagerWithKeepAlive<SurfaceId, ISyncCardServiceCallback> operationContextManager = new OperationContextManagerWithKeepAlive<SurfaceId, ISyncCardServiceCallback>(default(TimeSpan?));
      /// <summary>
      /// Keyed by surface and guarded by locking the dictionary itself. AddSyncCardHandler,
      /// FetchSyncCardSubscriberHandler and ShowSubscribers all take this lock.
      /// </summary>
      private readonly Dictionary<SurfaceId, SyncCardSubscriberHandler> syncCardSubscriberHandlers = new Dictionary<SurfaceId, SyncCardSubscriberHandler>();

      static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(SyncCardServiceManager));

      /// <summary>
      /// Builds one command level named after this class, holding three console commands, and adds
      /// it to the shared Interp instance.
      /// </summary>
      void RegisterCommands()
      {
         var cmdLevel = new CmdLevel(nameof(SyncCardServiceManager), "Manages the Sync Card Service and its subscribers.");
         cmdLevel.AddCmd(new Cmd("Version", "Show the version of every subscriber's callback", ShowSyncCardServiceCallbackVersions));
         cmdLevel.AddCmd(new Cmd("Contexts", "Show subscriber's contexts", ShowOperationContexts));
         cmdLevel.AddCmd(new Cmd("Subscribers", "Show info on subscribers", ShowSubscribers));
         Singleton<Interp>.Instance.AddCmd(cmdLevel);
      }

      /// <summary>
      /// Calls SyncCardServiceCallbackVersion over each stored callback channel. Every listed
      /// subscriber therefore costs a round trip to its client.
      /// </summary>
      void ShowSyncCardServiceCallbackVersions()
      {
         Console.WriteLine("Callback versions:");
         foreach (var operationContext in operationContextManager.GetOperationContexts())
            Console.WriteLine($"  Key [{operationContext.Key}] callback version {operationContext.Value.GetCallbackChannel<ISyncCardServiceCallback>().SyncCardServiceCallbackVersion()}");
      }

      void ShowOperationContexts()
      {
         Console.WriteLine("Operation contexts:");
         operationContextManager.Show("    ");
      }

      void ShowSubscribers()
      {
         Console.WriteLine("Subscribers:");
         // The lock is held for the whole listing. Until printing finishes, AddSyncCardHandler and
         // every data delivery that looks up a handler must wait.
         lock (syncCardSubscriberHandlers)
         {
            foreach (var subscriber in syncCardSubscriberHandlers)
            {
               Console.WriteLine($"  Subscriber {subscriber.Key}");
               subscriber.Value.Show("    ");
            }
         }
      }

      #endregion

      #region SyncCardService Callback Operations

      // ----------------------------------------------------------------------------
      //  SendMidiMessage
      // ----------------------------------------------------------------------------
      public Boolean SendMidiMessage(SurfaceId surfaceId, MidiMessage midiMessage)
      {
         // Returns the client's own reply when the surface has a stored callback channel. False
         // means there is no channel for this surface, the call threw and was logged, or the
         // client replied false; callers cannot tell these cases apart.
         try
         {
            ISyncCardServiceCallback syncCardServiceCallback = operationContextManager.GetCallbackChannel(surfaceId);
            if (syncCardServiceCallback != null)
               return syncCardServiceCallback.SendMidiMessage(midiMessage);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"SendMidiMessage: Failed sending MIDI message to subscriber {surfaceId} because: {unhandledException}");
         }
         return false;
      }

      // ----------------------------------------------------------------------------
      //  SendGpiOutputStates
      // ----------------------------------------------------------------------------
      public Boolean SendGpiOutputStates(SurfaceId surfaceId, GpioCollection gpiOuptutStates)
      {
         // Same contract as SendMidiMessage: false when there is no channel, the call failed, or
         // the client replied false.
         try
         {
            ISyncCardServiceCallback syncCardServiceCallback = operationContextManager.GetCallbackChannel(surfaceId);
            if (syncCardServiceCallback != null)
               return syncCardServiceCallback.SendGpiOutputStates(gpiOuptutStates);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"SendGpiOutputStates: Failed sending GPI output states to subscriber {surfaceId} because: {unhandledException}");
         }
         return false;
      }

      // ----------------------------------------------------------------------------
      //  SendFrameRate
      // ----------------------------------------------------------------------------
      public Boolean SendFrameRate(SurfaceId surfaceId, eFrameRate requestedFrameRate)
      {
         // Same contract as SendMidiMessage: the client's reply, or false when there is no channel
         // or the call threw.
         try
         {
            ISyncCardServiceCallback syncCardServiceCallback = operationContextManager.GetCallbackChannel(surfaceId);
            if (syncCardServiceCallback != null)
               return syncCardServiceCallback.SendFrameRate(requestedFrameRate);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"SendFrameRate: Failed sending frame rate to subscriber {surfaceId} because: {unhandledException}");
         }
         return false;
      }

      // ----------------------------------------------------------------------------
      //  SendTimecodeSource
      // ----------------------------------------------------------------------------
      public Boolean SendTimecodeSource(SurfaceId surfaceId, TimecodeSourceNames timecodeSource)
      {
         // Same contract as SendMidiMessage: the client's reply, or false when there is no channel
         // or the call threw.
         try
         {
            ISyncCardServiceCallback syncCardServiceCallback = operationContextManager.GetCallbackChannel(surfaceId);
            if (syncCardServiceCallback != null)
               return syncCardServiceCallback.SendTimecodeSource(timecodeSource);
         }
         catch (Exception unhandledException)
         {
            trace.TraceEvent(TraceEventType.Error, 0, $"SendTimecodeSource: Failed sending timecode source to subscriber {surfaceId} because: {unhandledException}");
         }
         return false;
      }

      #endregion

      #region Client Handler to Service Operations

      // ----------------------------------------------------------------------------
      //  RawMidiDataArrived
      // ----------------------------------------------------------------------------
      public void RawMidiDataArrived(SurfaceId surfaceId, RawMidiDataEventArgs rawMidiDataEventArgs)
      {
         // Data for a surface with no handler is discarded without a trace. SyncCardService calls
         // this from its pool task.
         FetchSyncCardSubscriberHandler(surfaceId)?.RaiseRawMidiDataArrived(rawMidiDataEventArgs);
      }

      // ----------------------------------------------------------------------------
      //  GpiInputDataArrived
      // ----------------------------------------------------------------------------
      public void GpiInputDataArrived(SurfaceId surfaceId, GpiInputDataEventArgs gpiInputDataEventArgs)
      {
         // Called from SyncCardService's pool task. Surfaces without a handler are ignored
         // silently.
         FetchSyncCardSubscriberHandler(surfaceId)?.RaiseGpiInputDataArrived(gpiInputDataEventArgs);
      }

      // ----------------------------------------------------------------------------
      //  TimecodeDataArrived
      // ----------------------------------------------------------------------------
      public void TimecodeDataArrived(SurfaceId surfaceId, TimecodeDataEventArgs timecodeDataEventArgs)
      {
         // Called on the service request thread. Surfaces without a handler are ignored silently.
         FetchSyncCardSubscriberHandler(surfaceId)?.RaiseTimecodeDataArrived(timecodeDataEventArgs);
      }

      // ----------------------------------------------------------------------------
      //  SyncCardDetected
      // ----------------------------------------------------------------------------
      public void SyncCardDetected(SurfaceId surfaceId)
      {
         // Called on the service request thread. A detection report for a surface without a
         // handler is ignored.
         FetchSyncCardSubscriberHandler(surfaceId)?.RaiseSyncCardDetected();
      }

      #endregion
   }
}
