/*
 * Builds a subject-to-domain map from a collection of arbitrary subjects by converting each
 * subject on its own through the session context. A null collection is logged as a warning and
 * yields null. An empty one yields SubjectDomainMap.Empty. Otherwise only subjects that convert to
 * a non-null domain appear in the result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	/// <summary>
	/// Maps collections of arbitrary subjects to domains by querying the session context.
	/// </summary>
	internal sealed class ArbitrarySubjectsToDomainsMapper :SubjectsToDomainsMapper 
    {
		private readonly ISessionContext context;

        /// <summary>Initializes a new instance of the <see cref="ArbitrarySubjectsToDomainsMapper"/> class.</summary>
        /// <param name="context">The session context.</param>
        public ArbitrarySubjectsToDomainsMapper(ISessionContext context) {
			PriroraAssert.Assert(context != null, "context is null");

			this.context = context;
		}
		
		public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection) {
			if (subjectCollection == null) {
				context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", new object[] {"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"});
				return null;
            }

            if (subjectCollection.Count == 0) {
                context.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", new object[] {"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"});
                return SubjectDomainMap.Empty;
            }

            // The subjects are copied out first. The list is sized to the full count, which is an
            // upper bound because subjects that don't convert are left out.
            Subject[] subjects = subjectCollection.CloneSubjects();
            var subjectDomainList = new List<KeyValuePair<Subject, Domain>>(subjectCollection.Count);

            foreach (Subject subject in subjects) {
                Domain domain = context.ConvertSubjectToDomain(subject);
                // Subjects with no domain are dropped without a trace; for example, three subjects
                // of which one has no domain give a map of two pairs.
                if (domain != null) subjectDomainList.Add(new KeyValuePair<Subject, Domain>(subject, domain));
            }

            return new SubjectDomainMap(subjectDomainList);
        }
    }
}
