/*
 * Wraps a dictionary from each subject to its process manager condition info, whose
 * BatchBuildAddinAndDisconnectNetwork value serves as a results cache id. CollectResults gathers
 * query results per subject tagged with that id, and FilterCurrent later keeps only results whose
 * id still matches the subject's info in the dictionary. Results collected before a subject's info
 * changed, or for a subject since removed, are thereby dropped.
 */
namespace RoutingEngine.ClientServices
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

    using PRIRORA.Severity;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;
    using PRIRORA.RoutingEngine.ClientServices.Querying;

    #endregion

    sealed class SubjectManagerCollection : IEnumerable< KeyValuePair< Subject, ProcessManagerConditionInfo >>
	{
		readonly Dictionary<Subject, ProcessManagerConditionInfo> subjects = new Dictionary<Subject, ProcessManagerConditionInfo>();

        /// <summary>
        /// Stores the caller's dictionary itself, so changes made by the caller or through Subjects
        /// show up in Count, lookups and filtering.
        /// </summary>
        public SubjectManagerCollection( Dictionary< Subject, ProcessManagerConditionInfo > subjects) => this.subjects = subjects;

        /// <summary>
        /// Gets the dictionary passed to the object.
        /// </summary>
        public Dictionary< Subject, ProcessManagerConditionInfo > Subjects => this.subjects;

        public int Count => this.subjects.Count;

        /// <summary>
        /// Passes null as the fallback, which IsCurrent treats as a subject that is no longer
        /// tracked.
        /// </summary>
        public ProcessManagerConditionInfo GetManagerInfo( Subject subject) => this.subjects.TryGetValueOrDefault(subject, null);

		public SubjectAndQueryResults[] FilterCurrent(
            IEnumerable< SubjectAndQueryResults > results)
		{
			return results.Where(IsCurrent).ToArray();
		}

        /// <summary>
        /// The cache id is read alongside the selector's results for each subject, and subjects
        /// whose selector yields nothing are left out; three subjects with one empty result give a
        /// two-element array.
        /// </summary>
        public SubjectAndQueryResults[] CollectResults(
            Func< IProvidesResultsCache, IEnumerable< RoutingQueryResult > > resultsSelector)
        {
            return this.subjects.Select(
                pair => new
                    {
                        subject        = pair.Key,
                        resultsCacheId = pair.Value.BatchBuildAddinAndDisconnectNetwork,
                        updatedResults = resultsSelector(pair.Value).ToArray()
                    }).Where(
                        entry => entry.updatedResults.Length != 0).Select(
                            entry => new SubjectAndQueryResults(
                                entry.subject, entry.updatedResults, entry.resultsCacheId)).ToArray();
        }

		public IEnumerator<KeyValuePair<Subject, ProcessManagerConditionInfo>> GetEnumerator()
		{
			return this.subjects.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		bool IsCurrent(SubjectAndQueryResults results)
		{
            ProcessManagerConditionInfo managerInfo = this.GetManagerInfo(results.Subject);

			// Both conditions must hold: the subject is still present and its current id equals
			// the id recorded when the results were collected.
			return managerInfo != null && managerInfo.BatchBuildAddinAndDisconnectNetwork == results.ResultsCacheId;
		}
    }
}
