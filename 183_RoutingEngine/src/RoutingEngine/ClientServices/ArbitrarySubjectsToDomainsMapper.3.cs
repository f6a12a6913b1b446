/*
 * Builds a subject-to-domain map by asking the session context to convert each subject, with no
 * filtering by IO style or regularity beforehand. A null collection gives null and a warning
 * trace, and an empty one gives SubjectDomainMap.Empty with an informational trace. A subject
 * whose conversion returns null is left out of the result.
 */
namespace RoutingEngine.ClientServices {
	#region Using Directives

	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.Routing.Remote;
	using PRIRORA.RoutingEngine.ClientServices;
	using PRIRORA.RoutingEngine.ClientServices.Subjects;
	using PRIRORA.UtilsLib;
	using System.Diagnostics;

	#endregion Using Directives

	/// <summary>
	/// 	Maps subjects to domains arbitrarily (regardless of IO style, regularity, etc.)
	/// </summary>
	internal sealed class ArbitrarySubjectsToDomainsMapper: SubjectsToDomainsMapper {
		private readonly ISessionContext sessionContext;

		public ArbitrarySubjectsToDomainsMapper(ISessionContext sessionContext) {
			this.sessionContext = sessionContext;
		}

		public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection) {
			if (subjectCollection == null) {
				sessionContext.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", @"ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
				return null;
			}
			if (subjectCollection.Count == 0) {
				sessionContext.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", @"ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
				return SubjectDomainMap.Empty;
			}

			Subject[] subjects = subjectCollection.CloneSubjects();
			List<KeyValuePair<Subject, Domain>> pairs = new List<KeyValuePair<Subject, Domain>>();
			pairs.AddRange(subjects.Select(MapSubjectToDomain));
			// This filter is what drops the unconvertible subjects, so the returned map can be
			// empty even when the input collection was not.
			return new SubjectDomainMap(pairs.Where(pair => pair.Value != null));
		}

		private KeyValuePair<Subject, Domain> MapSubjectToDomain(Subject subject) {
			return new KeyValuePair<Subject, Domain>(subject, sessionContext.ConvertSubjectToDomain(subject));
		}
	}
}
