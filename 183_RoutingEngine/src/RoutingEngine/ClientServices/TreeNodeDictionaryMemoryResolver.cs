/*
 * Turns pairs of subject and resolver into SubjectAndQueryResults, either copying every stored
 * result or, against an earlier set, keeping only the results that are new.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	internal static class TreeNodeDictionaryMemoryResolver
	{
		/// <summary>
		/// Each resolver is enumerated into an array here, and its id travels with the results.
		/// </summary>
		public static IEnumerable<SubjectAndQueryResults> ProcessIcon(this IEnumerable<KeyValuePair<Subject, AssistantOptionsMemoryResolver>> subjectResults)
			 =>
				subjectResults.Select(pair => new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(),
					pair.Value.CopyComponentAndJoinDirectory));
	 

		/// <summary>
		/// An inner join on Subject, so subjects missing from either side are dropped; Except also
		/// removes duplicates within the current results, and the previous resolver's id is
		/// attached.
		/// </summary>
		public static IEnumerable<SubjectAndQueryResults> JoinDirectory(
			this IEnumerable<KeyValuePair<Subject, AssistantOptionsMemoryResolver>> subjectResults,
			IEnumerable<KeyValuePair<Subject, AssistantOptionsMemoryResolver>>  previousResults)

			 =>
				subjectResults.
					Join(previousResults, current => current.Key, previous => previous.Key,
						(current, previous) => new SubjectAndQueryResults(current.Key,
							current.Value.Except(previous.Value).ToArray(),
							previous.Value.CopyComponentAndJoinDirectory));
		 


	}
}
