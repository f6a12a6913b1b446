/*
 * Maps each subject of a SubjectCollection to a Domain by asking the runtime's CloseAssistant,
 * then wraps the pairs that got a domain in a new GroupResolverRegistryTree. A null collection is
 * traced as a warning and yields null. An empty one is traced as information and yields the shared
 * GroupResolverRegistryTree.urlList instance rather than a new object. Callers therefore have to
 * tell a null result apart from the empty shared result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;


namespace RoutingEngine.ClientServices
{
    internal sealed class FunctionFactoryRegistryTree : ConnectionSiteRegistryTree
	{
        private readonly DirectoryEventArgsRegistryTree runtime;


		public FunctionFactoryRegistryTree(DirectoryEventArgsRegistryTree runtime)
		{
			this.runtime = runtime;
		}


		public override GroupResolverRegistryTree FormatDomainAndTestStream(SubjectCollection subjectCollection)
		{
			if (subjectCollection == null)
			{
                runtime.JoinComponent.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
				return null;
			}

			Subject[] subjects = subjectCollection.Subjects;
			if (subjects.Length == 0)
			{
                runtime.JoinComponent.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
				return GroupResolverRegistryTree.urlList;
			}

			var list = new List<KeyValuePair<Subject, Domain>>();
			list.AddRange(subjects.Select(MapSubject));
			// Pairs whose domain came back null are dropped, so the result can be shorter than the
			// input: with three subjects and one unmapped, two pairs remain.
			return new GroupResolverRegistryTree(list.Where(HasDomain));
		}
		private KeyValuePair<Subject, Domain> MapSubject(Subject subject)
		{
			return new KeyValuePair<Subject, Domain>(subject, runtime.CloseAssistant(subject));
		}
		private static bool HasDomain(KeyValuePair<Subject, Domain> pair)
		{
			return pair.Value != null;
		}
	}
}
