/*
 * Maps the subjects in a collection to domains through the session context. A null collection
 * yields null and an empty one yields the shared empty map, each with a trace event. Each subject
 * is paired with the domain that ConvertSubjectToDomain returns. Pairs whose domain is null are
 * dropped before the SubjectDomainMap is built, so subjects that cannot be resolved vanish without
 * an error.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
namespace PRIRORA.RoutingEngine.ClientServices
{
    internal sealed class ArbitrarySubjectsToDomainsMapper
        : SubjectsToDomainsMapper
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
                sessionContext.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            var subs = subjects.Subjects;

            if (subs.Length == 0)
            {
                sessionContext.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            var map = new List<KeyValuePair<Subject, Domain>>();

            // Subjects are converted in their original order, and a subject listed twice yields
            // two pairs.
            map.AddRange(subs.Select(MapSubjectToDomain));

            // Filtering on a null Value happens after conversion, so every subject is still passed
            // to the converter once.
            return new SubjectDomainMap(map.Where(subjectToDomainMap => subjectToDomainMap.Value != null));
        }

        private KeyValuePair<Subject, Domain> MapSubjectToDomain(Subject subject)
        {
            return new KeyValuePair<Subject, Domain>(subject, sessionContext.ConvertSubjectToDomain(subject));
        }
    }
}
