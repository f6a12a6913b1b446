/*
 * Base class for one session's subject state: the input SubjectCollection and the SubjectDomainMap
 * produced from it by the session's mapper, both guarded by the rootHandlerAndoptionsCache lock.
 * OpenWindowAndSaveStream checks the subjects and stores them together with their mapping, and
 * IncreaseMenuAndSaveStream clears both. While subjects are stored, SelectSelectionAndSaveStream
 * returns a fresh SubjectCollection carrying the mapped subjects, the effective sub-domain count
 * and a routed flag. Dispose clears every reference, including the context and mapper.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace RoutingEngine.ClientServices
{
   internal abstract class StoreScopeSymbolSite : DisposableObject
   {
      private readonly SeverityTraceSource traceSource;
      protected SeverityTraceSource TraceSource => traceSource;
      private ISessionContext sessionContext;

      public ISessionContext Context
      {
         get => sessionContext;
         private set => sessionContext = value;
      }
      private int sessionId;
      public int Id
      {
         get => sessionId;
         private set => sessionId = value;
      }
      /// <summary>
      /// The lock object is protected, so derived sessions can take the same lock as the subject
      /// state.
      /// </summary>
      protected object rootHandlerAndoptionsCache = new object();
      private SubjectsToDomainsMapper subjectsMapper;
      private SubjectsToDomainsMapper SubjectsMapper
      {
         get => subjectsMapper;
         set => subjectsMapper = value;
      }
      private SubjectCollection inputSubjects;
      protected SubjectCollection InputSubjects
      {
         get => inputSubjects;
         private set => inputSubjects = value;
      }
      private SubjectDomainMap subjectDomainMap;
      protected SubjectDomainMap SubjectDomainMap
      {
         get => subjectDomainMap;
         private set => subjectDomainMap = value;
      }
      /// <summary>
      /// Holds from a successful OpenWindowAndSaveStream until IncreaseMenuAndSaveStream or
      /// Dispose.
      /// </summary>
      internal bool LoadServerAndSaveStream => InputSubjects != null;
      internal SubjectCollection SelectSelectionAndSaveStream
      {
         get
         {
            lock( rootHandlerAndoptionsCache )
            {
               // A session that has not begun, or has ended, returns null rather than an empty
               // collection.
               if( !LoadServerAndSaveStream )
                  return null;

               var map = SubjectDomainMap;

               // The ?? binds tighter than ?:, so mapped subjects are used whenever a map exists;
               // otherwise the input's DisposeFunction result is used, and Subject.None only when
               // that result is null. A null result here can therefore come only from
               // map.Subjects.
               var subjects = map != null ? map.Subjects : InputSubjects?.DisposeFunction() ?? new[] {Subject.None};

               if( subjects == null )
               {
                  TraceSource.TraceEvent( TraceEventType.Error, 0,
                                          "get_MappedSubjects: subjects is null" );
                  return SubjectCollection.Empty;
               }

               // Falls back to 0 when there is no domains manager; a null map also yields 0 inside
               // SaveStream.
               var subDomainCount = NetManager.Instance.Domains?.SaveStream( map ) ?? 0;

               // False for any style other than by-logical-ID and for a null map.
               var isRouted = map.TogglePlugin( InputSubjects.IOStyle );

               return new SubjectCollection( subjects, InputSubjects.IOStyle, InputSubjects.Style, subDomainCount,
                                             isRouted );
            }
         }
      }
      /// <summary>
      /// The trace source is taken from the context once, so it stays usable after Dispose clears
      /// Context.
      /// </summary>
      internal StoreScopeSymbolSite(ISessionContext context, int id,
                                    SubjectsToDomainsMapper mapper)
      {
         PriroraAssert.Assert( context != null, "sessionContext != null" );
         PriroraAssert.Assert( mapper != null, "subjectsMapper != null" );

         traceSource = context.Trace;
         Context = context;
         Id = id;
         SubjectsMapper = mapper;
      }
      /// <summary>
      /// Any null subject rejects the whole collection before anything is stored; InitNewSession
      /// then ends the session and throws.
      /// </summary>
      public virtual bool OpenWindowAndSaveStream(SubjectCollection subjects)
      {
         PriroraAssert.Assert( subjects != null, "subjects != null" );

         foreach( var subject in subjects )
         {
            if( subject == null )
            {
               TraceSource.TraceEvent( TraceEventType.Error, 0,
                                       "Session.Begin: one or more provided subjects is null" );
               return false;
            }
         }

         lock( rootHandlerAndoptionsCache )
         {
            InputSubjects = subjects;
            // The map is built under the lock, so SelectSelectionAndSaveStream never sees new
            // input subjects paired with the old map.
            SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains( subjects );
            return true;
         }
      }
      /// <summary>
      /// EndSession calls this before Dispose, so derived overrides can still rely on Context here.
      /// </summary>
      public virtual void IncreaseMenuAndSaveStream()
      {
         lock( rootHandlerAndoptionsCache )
         {
            InputSubjects = null;
            SubjectDomainMap = null;
         }
      }
      /// <summary>
      /// References are cleared under the lock, and base disposal runs even if clearing throws.
      /// </summary>
      protected override void Dispose(bool canDisposeManagedResources)
      {
         lock( rootHandlerAndoptionsCache )
         {
            try
            {
               InputSubjects = null;
               SubjectDomainMap = null;
               Context = null;
               SubjectsMapper = null;
            }
            finally
            {
               base.Dispose( canDisposeManagedResources );
            }
         }
      }
   }
}
