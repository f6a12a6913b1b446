/*
 * Maps a SubjectCollection to a SubjectDomainMap by converting each subject with the session
 * context's ConvertSubjectToDomain. A null collection logs a warning and yields null, while an
 * empty one logs at information level and yields SubjectDomainMap.Empty. Subjects that convert to
 * null are left out, so the map can hold fewer pairs than there were subjects.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;

namespace RoutingEngine.ClientServices
{
   internal sealed class
      DirectoryResolverSymbolSite : SubjectsToDomainsMapper
   {
      private readonly ISessionContext context;

      /// <summary>
      /// The context is kept for the object's whole lifetime and supplies both tracing and subject
      /// conversion.
      /// </summary>
      public DirectoryResolverSymbolSite(ISessionContext context)
      {
         PriroraAssert.Assert( context != null, "context is null" );

         this.context = context;
      }

      public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection)
      {
         if( subjectCollection == null )
         {
            context.Trace.TraceEvent( TraceEventType.Warning, 0,
                                      "{0} Provided collection of subjects is invalid",
                                      "ArbitrarySubjectsToDomainsMapper.ValidateSubjects" );
            return null;
         }

         if( subjectCollection.Count == 0 )
         {
            context.Trace.TraceEvent( TraceEventType.Information, 0,
                                      "{0} Provided collection of subjects is empty",
                                      "ArbitrarySubjectsToDomainsMapper.ValidateSubjects" );
            return SubjectDomainMap.Empty;
         }

         var subjects = subjectCollection.DisposeFunction();

         // The capacity is the subject count, which is an upper bound because failed conversions
         // add no pair.
         var pairs = new List<KeyValuePair<Subject, PRIRORA.SolraLor.Domains.Domain>>(subjectCollection.Count);
         foreach( var subject in subjects )
         {
            // Subjects are converted one at a time in enumeration order, so the pairs keep the
            // subjects' order.
            var domain = context.ConvertSubjectToDomain( subject );

            if( domain != null )
               pairs.Add( new KeyValuePair<Subject, PRIRORA.SolraLor.Domains.Domain>( subject, domain ) );
         }

         return new SubjectDomainMap( pairs );
      }
   }
}
