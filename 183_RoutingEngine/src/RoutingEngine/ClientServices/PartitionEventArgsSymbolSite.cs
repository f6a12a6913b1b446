/*
 * Abstract base for a service that keeps several sessions at once, keyed by integer ID, each with
 * its own stored SubjectCollection. StartSession ends any existing session for the ID, stores the
 * subjects and calls InitNewSession. InitNewSession creates the session through SelectProject,
 * registers it, calls the ReduceEmulator hook, begins it with OpenWindowAndSaveStream and then
 * calls the ExtractCommand hook. EndSession runs the CleanDockingPane hook, unregisters the
 * session, clears it and disposes it. Every change to the two dictionaries happens under syncRoot,
 * and the public operations trace exceptions instead of throwing them. The class is also the
 * ISessionContext its sessions use for tracing, routing and subject conversion.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RoutingEngine.ClientServices
{
   internal abstract class PartitionEventArgsSymbolSite<TSession, TCallback> : ServiceWithCallback<TCallback>,
      IMultipleSessionService, IKeepAlive, ISessionContext
         where TSession : StoreScopeSymbolSite
         where TCallback : class
   {
      public const Layers keywordsCount = Layers.PhysicalAndLinkLayers;
      public SeverityTraceSource Trace => trace;
      public Router RoutingContext => Router.Instance;
      /// <summary>
      /// Mappers such as DirectoryResolverSymbolSite call this through ISessionContext for each
      /// subject, and it delegates to IconQueueSymbolSite.Instance.HidePane.
      /// </summary>
      public Domain ConvertSubjectToDomain(Subject subject)
      {
         return IconQueueSymbolSite.Instance.HidePane( subject );
      }
      private readonly SeverityTraceSource trace;
      protected PartitionEventArgsSymbolSite(string name, SeverityTraceSource traceSource) : base( name, traceSource )
      {
         trace = traceSource;
      }
      public abstract void SendMessage(MsgEventArgs message);
      private readonly object syncRoot = new object();

      /// <summary>
      /// An entry is added only by InitNewSession and removed only by EndSession.
      /// </summary>
      private readonly Dictionary<int, TSession> currentSessions =
         new Dictionary<int, TSession>();

      private Dictionary<int, TSession> CurrentSessions => currentSessions;
      /// <summary>
      /// The subjects for an ID stay stored after a failed start or an EndSession, so
      /// RestartSession can rebuild from them; only StopSession removes them.
      /// </summary>
      private readonly Dictionary<int, SubjectCollection> sessionSubjects =
         new Dictionary<int, SubjectCollection>();

      private Dictionary<int, SubjectCollection> Subjects => sessionSubjects;

      /// <summary>
      /// Looks the session up under the lock and uses it after releasing the lock. An unknown ID
      /// returns false without tracing. A stored null session is traced and sent to the client as
      /// an error message with Second duration.
      /// </summary>
      protected bool DisableProject(int sessionId, out TSession session)
      {
         lock( syncRoot )
         {
            if( !CurrentSessions.TryGetValue( sessionId, out session ) )
            {
               return false;
            }
         }

         if( session != null )
         {
            return true;
         }

         Trace.TraceEvent( TraceEventType.Error, 0, "Service has no current session." );
         SendMessage( new ErrorMsgEventArgs( "Service has no current session.",
                                             MsgAssignerArgs.StatusMessageDuration.Second ) );
         return false;
      } protected abstract TSession SelectProject(SubjectStyle style, int sessionId);
      /// <summary>
      /// The existing session for the ID is ended before the new subjects overwrite the stored
      /// ones. The method returns true only when initialisation succeeds; any exception, including
      /// the InvalidOperationException from InitNewSession, is traced and gives false.
      /// </summary>
      public bool StartSession(SubjectCollection subjects, int sessionId)
      {
         try
         {
            // The thread's debug name is set for the call and always cleared in the finally block.
            ThreadManager.AddAndSetDebugName( "Service.StartSession" );
            lock( syncRoot )
            {
               EndSession( sessionId );
               Subjects[sessionId] = subjects;
               InitNewSession( sessionId );

               return true;
            }
         }
         catch( Exception ex )
         {
            Trace.TraceEvent( TraceEventType.Error, 0, $"StartSession: Encountered exception: {ex}" );
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }

         return false;
      }
      /// <summary>
      /// Stopping an unknown ID is harmless: EndSession does nothing and the failed removal is
      /// traced only at verbose level.
      /// </summary>
      public void StopSession(int sessionId)
      {
         try
         {
            ThreadManager.AddAndSetDebugName( "Service.StopSession" );
            lock( syncRoot )
            {
               EndSession( sessionId );

               if( !Subjects.Remove( sessionId ) )
               {
                  Trace.TraceEvent(
                     TraceEventType.Verbose, 0,
                     $"{nameof( StopSession )}: could not remove subject for ID {sessionId} as it does not exist." );
               }
            }
         }
         catch( Exception ex )
         {
            Trace.TraceEvent( TraceEventType.Error, 0, $"StopSession: Encountered exception: {ex}" );
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }
      /// <summary>
      /// A restart needs subjects stored by an earlier StartSession and reuses them; without them
      /// it returns false and leaves any current session in place.
      /// </summary>
      public bool RestartSession(int sessionId)
      {
         try
         {
            ThreadManager.AddAndSetDebugName( "Service.RestartSession" );
            lock( syncRoot )
            {
               if( !Subjects.ContainsKey( sessionId ) )
               {
                  return false;
               }

               EndSession( sessionId );
               InitNewSession( sessionId );

               return true;
            }
         }
         catch( Exception ex )
         {
            Trace.TraceEvent( TraceEventType.Error, 0, $"RestartSession: Encountered exception: {ex}" );
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }

         return false;

      } private void InitNewSession(int sessionId)
      {
         // StartSession stores whatever it is given, so a null collection is caught here.
         if( !Subjects.TryGetValue( sessionId, out var subjects ) || subjects == null )
         {
            throw new InvalidOperationException(
               "New session can not be initialised because no subjects are specified" );
         }
         var session = SelectProject( subjects.Style, sessionId );
         // The session is registered before it begins, so EndSession can find and dispose it if
         // beginning fails.
         CurrentSessions[sessionId] = session;

         ReduceEmulator( session );

         if( !session.OpenWindowAndSaveStream( subjects ) )
         {
            Trace.TraceEvent( TraceEventType.Error, 0, $"InitNewSession failed: session failed to begin" );
            EndSession( sessionId );
            throw new InvalidOperationException( "Session failed to begin" );
         }

         ExtractCommand( session );
      }
      /// <summary>
      /// Called only from Dispose while syncRoot is held; each EndSession call removes its own
      /// entry from CurrentSessions.
      /// </summary>
      private void EndAllSessions()
      {
         foreach( var id in CurrentSessions.Keys.DisposeFunction() )
         {
            EndSession( id );
         }
      }
      /// <summary>
      /// Callers hold syncRoot. The hook runs while the session is still registered, and the
      /// session's subject state is cleared before disposal. An unknown ID is ignored, and the
      /// stored subjects are left untouched.
      /// </summary>
      private void EndSession(int sessionId)
      {
         if( !CurrentSessions.TryGetValue( sessionId, out var session ) )
         {
            return;
         }

         CleanDockingPane( session );

         CurrentSessions.Remove( sessionId );
         session.IncreaseMenuAndSaveStream();

         session.Dispose();
      }
      /// <summary>
      /// ReduceEmulator runs before the session begins, ExtractCommand only after it begins
      /// successfully, and CleanDockingPane before it is unregistered; all three run under syncRoot
      /// and do nothing by default.
      /// </summary>
      protected virtual void ReduceEmulator(TSession session)
      {
      }
      protected virtual void ExtractCommand(TSession session)
      {
      }
      protected virtual void CleanDockingPane(TSession session)
      {
      }
      /// <summary>
      /// Sessions are ended only on explicit disposal, and base disposal runs even if ending them
      /// throws.
      /// </summary>
      protected override
         void Dispose(bool disposing)
      {
         try
         {
            if( disposing )
            {
               lock( syncRoot )
               {
                  EndAllSessions();
               }
            }
         }
         finally
         {
            base.Dispose( disposing );
         }
      }
   }
}
