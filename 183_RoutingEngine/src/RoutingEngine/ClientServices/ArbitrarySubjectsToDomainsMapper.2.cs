/*
 * Converts each subject in a collection to a domain through the session context and keeps only the
 * subjects that produced a domain. A null collection logs a warning and returns null. An empty
 * collection logs information and returns SubjectDomainMap.Empty. Otherwise the code works on the
 * result of CloneSubjects, converts the subjects one at a time in order, and builds a
 * SubjectDomainMap from the pairs whose domain is not null.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;


namespace RoutingEngine.ClientServices
{
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        private readonly ISessionContext sessionContext;
        
        public ArbitrarySubjectsToDomainsMapper(ISessionContext sessionContext)
        {
            this.sessionContext = sessionContext;
        }
        
        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection)
        {
            if (subjectCollection == null)
            {
                sessionContext.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} Provided collection of subjects is invalid",
                    nameof(ArbitrarySubjectsToDomainsMapper) + "." + "ValidateSubjects"
                );
                // Callers must handle null separately, because it differs from the empty map
                // returned for a collection with no subjects.
                return null;
            }
            
            if (subjectCollection.Count == 0)
            {
                sessionContext.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} Provided collection of subjects is empty",
                    nameof(ArbitrarySubjectsToDomainsMapper) + "." + "ValidateSubjects"
                );
                return SubjectDomainMap.Empty;
            }
            
            var subjects = subjectCollection.CloneSubjects();
            
            var subjectDomains = new List<KeyValuePair<Subject, Domain>>();
            subjectDomains.AddRange(
                subjects.Select(MapSubjectToDomain)
            );
            
            // Subjects whose conversion returned null are dropped, so the map can be smaller than
            // the input; for example, three subjects where one has no domain give two pairs.
            return new SubjectDomainMap(subjectDomains.Where(arg => arg.Value is object));
        }
        
        private KeyValuePair<Subject, Domain> MapSubjectToDomain(Subject arg)
        {
            // The subject stays the key even when the converter returns null, so the filter above
            // can remove that pair.
            return new KeyValuePair<Subject, Domain>(arg, sessionContext.ConvertSubjectToDomain(arg));
        }
    }
}
