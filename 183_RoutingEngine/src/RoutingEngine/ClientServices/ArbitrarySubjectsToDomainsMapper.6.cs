/*
 * Maps an arbitrary list of subjects to domains, one subject at a time, through the session
 * context's ConvertSubjectToDomain, and keeps only subjects that resolved to a non-null domain. A
 * null collection is traced as a warning and returns null. An empty collection is traced as
 * information and returns SubjectDomainMap.Empty. Callers therefore have to handle three distinct
 * outcomes.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using System.Linq;

namespace RoutingEngine.ClientServices
{
	internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
	{
		private readonly ISessionContext sessionContext;

		public ArbitrarySubjectsToDomainsMapper(ISessionContext context)
		{
			sessionContext = context;
		}

		public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects)
		{
			Subject[] subjectItems;
			if (subjects == null)
			{
				sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", new object[]
				{
					"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"
				});
				return null;
			}
			subjectItems = subjects.Subjects;
			if (subjectItems.Length == 0)
			{
				sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", new object[]
				{
					"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"
				});
				return SubjectDomainMap.Empty;
			}
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Subject, Domain>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Subject, Domain>>();
			// Each subject is paired with its converted domain in input order, and unresolved
			// subjects carry a null value until the filter below drops them; for example, three
			// subjects with one unresolved give a map with two entries.
			list.AddRange(subjectItems.Select(MapSubject));
			return new SubjectDomainMap(from xt in list
			where xt.Value != null
			select xt);
		}

		private System.Collections.Generic.KeyValuePair<Subject, Domain> MapSubject(Subject subject)
		{
			return new System.Collections.Generic.KeyValuePair<Subject, Domain>(subject, sessionContext.ConvertSubjectToDomain(subject));
		}
	}
}
