using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Mapper which maps subjects to their corresponding domain. This class assumes no particular pattern
    /// for the provided subjects. Instead, subjects are validated to ensure that they exist and
    /// that they are valid sources/destinations which can be routed.
    /// </summary>
    internal sealed class DockingPaneHelperOutlineAttribute : SubjectsToDomainsMapper
    {
        private readonly ISessionContext context;

        public DockingPaneHelperOutlineAttribute(ISessionContext context)
        {
            PriroraAssert.Assert(context != null, "context is null");
            this.context = context;
        }

        /// <summary>
        /// A null collection gives a null map and an empty one gives SubjectDomainMap.Empty, so
        /// callers must handle both.
        /// </summary>
        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection)
        {
            if (subjectCollection == null)
            {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid",
                    "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            if (subjectCollection.Count == 0)
            {
                context.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty",
                    "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            // Enumerate the provided subjects and translate them to their corresponding Domains.
            var subjects = subjectCollection.RegisterTreeNode();
            var validSubjects = new List<KeyValuePair<Subject, Domain>>(subjectCollection.Count);

            // Subjects that do not resolve to a domain are dropped without a trace, so the map can
            // be smaller than the input, or even empty.
            foreach (var subject in subjects)
            {
                Domain domain = context.ConvertSubjectToDomain(subject);
                if(domain != null)
                {
                    validSubjects.Add(new KeyValuePair<Subject, Domain>(subject, domain));
                }
            }

            return new SubjectDomainMap(validSubjects);
        }
    }
}
