/*
 * Turns a collection of subjects into a SubjectDomainMap by asking the session context to resolve
 * each subject to a domain. Only the pairs that resolve are kept. Sessions call it from Begin, and
 * the map it returns feeds MappedSubjects and the huge-unit prefix check.
 */
namespace RoutingEngine.ClientServices {
    using System.Diagnostics;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Routing.Remote;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Adapter class: maps all available subjects onto their corresponding domains
    /// </summary>
    internal sealed class DomainsToSubjectsMapper : SubjectsToDomainsMapper {
        private readonly ISessionContext context;

        public DomainsToSubjectsMapper(ISessionContext context) {
            PriroraAssert.Assert(context != null, "context is null");
            this.context = context;
        }

        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection) {
            // A null collection logs a warning and yields null rather than a map. An empty
            // collection yields SubjectDomainMap.Empty.
            if (subjectCollection == null) {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            if (subjectCollection.Count == 0) {
                context.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            var subjects = subjectCollection.ToArray();
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Subject, Domain>>(subjectCollection.Count);
            foreach (var subject in subjects) {
                var domain = context.ConvertSubjectToDomain(subject);
                // Subjects that resolve to no domain are dropped without a trace, so the map can
                // be smaller than the input: three subjects with one unresolved give a two-entry
                // map.
                if (domain != null) {
                    result.Add(new System.Collections.Generic.KeyValuePair<Subject, Domain>(subject, domain));
                }
            }

            return new SubjectDomainMap(result);
        }
    }
}
