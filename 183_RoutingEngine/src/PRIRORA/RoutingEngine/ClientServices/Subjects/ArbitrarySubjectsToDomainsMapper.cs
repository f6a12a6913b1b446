/*
 * Maps each subject of a collection to a domain by asking the session context to convert it, and
 * keeps only the subjects that produced a domain. A null collection is traced as a warning and
 * yields null. An empty one is traced as information and yields the shared empty map.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        private readonly ISessionContext sessionContext;

        public ArbitrarySubjectsToDomainsMapper(ISessionContext sessionContext)
        {
            this.sessionContext = sessionContext;
        }

        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects)
        {
            if (subjects == null)
            {
                sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            Subject[] subjArray = subjects.Subjects;

            if (subjArray.Length == 0)
            {
                sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            var subList = new List<KeyValuePair<Subject, Domain>>();
            // AddRange enumerates the projection once, so each subject is converted exactly once
            // and in collection order.
            subList.AddRange(subjArray.Select(MapSubject));

            // Pairs whose domain is null are dropped, so three subjects with one unconvertible
            // give a map of two entries.
            return new SubjectDomainMap(subList.Where(v => v.Value != null));
        }

        private KeyValuePair<Subject, Domain> MapSubject(Subject subject)
        {
            return new KeyValuePair<Subject, Domain>(subject, sessionContext.ConvertSubjectToDomain(subject));
        }
    }
}
