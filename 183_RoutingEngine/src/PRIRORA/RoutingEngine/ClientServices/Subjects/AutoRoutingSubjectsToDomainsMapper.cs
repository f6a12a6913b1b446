/*
 * Builds a subject-to-domain map by asking the session context to convert each subject and keeping
 * only non-null domains. A subject that appears twice keeps the domain from its last conversion,
 * because entries are set by key. When nothing converts, null is returned instead of an empty map.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    public sealed class AutoRoutingSubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        private readonly ISessionContext sessionContext;

        public AutoRoutingSubjectsToDomainsMapper(ISessionContext context)
        {
            sessionContext = context;
        }

        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects)
        {
            Dictionary<Subject, Domain> result = new Dictionary<Subject, Domain>();
            foreach (Subject sub in subjects)
            {
                Domain dom = sessionContext.ConvertSubjectToDomain(sub);
                if (dom != null)
                {
                    result[sub] = dom;
                }
            }
            // Callers get null rather than an empty map, so they must check for it.
            if (result.Count <= 0)
            {
                return null;
            }
            return new SubjectDomainMap(result);
        }
    }
}
