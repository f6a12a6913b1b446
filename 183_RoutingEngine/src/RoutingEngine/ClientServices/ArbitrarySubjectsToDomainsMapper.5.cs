/*
 * Maps an arbitrary set of subjects to domains one at a time through the session context, and
 * drops any subject whose conversion yields no domain. A null collection is logged as a warning
 * and returns null. An empty one is logged as information and returns the shared empty map, so
 * callers must handle both outcomes.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        private readonly ISessionContext context;

        public ArbitrarySubjectsToDomainsMapper(ISessionContext context)
        {
            this.context = context;
        }

        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects)
        {
            if (subjects == null)
            {
                context.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            Subject[] subjectArray = subjects.Subjects;

            if (subjectArray.Length == 0)
            {
                context.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            List<KeyValuePair<Subject, Domain>> pairs = new List<KeyValuePair<Subject, Domain>>();
            pairs.AddRange(subjectArray.Select(MapSubject));

            // Pairs whose domain is null are filtered out here, so three subjects where one fails
            // to convert give a two-entry map.
            return new SubjectDomainMap(pairs.Where(pair => pair.Value != null));
        }

        private KeyValuePair<Subject, Domain> MapSubject(Subject subject)
        {
            return new KeyValuePair<Subject, Domain>(subject, context.ConvertSubjectToDomain(subject));
        }
    }
}
