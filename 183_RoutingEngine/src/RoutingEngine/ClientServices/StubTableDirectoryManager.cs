using System.Collections;
using System.Collections.Generic;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Small support class for storing Subject mappings per client.
	/// </summary>
	internal sealed class StubTableDirectoryManager : IEnumerable<KeyValuePair<Subject, PageTokenDirectoryManager>>
	{
		private readonly Dictionary<Subject, PageTokenDirectoryManager> subjectTokens = new Dictionary<Subject, PageTokenDirectoryManager>();

        /// <summary>
        /// The dictionary is stored as given rather than copied, so changes made by the caller are
        /// visible here and the reverse.
        /// </summary>
        public StubTableDirectoryManager(Dictionary<Subject, PageTokenDirectoryManager> subjectTokens)
		{
			PriroraAssert.Assert (subjectTokens != null);
			this.subjectTokens = subjectTokens;
		}

		public Dictionary<Subject, PageTokenDirectoryManager> ConnectToolbox => subjectTokens;

		public int SortStore => subjectTokens.Count;

		/// <summary>
		/// Looks up the page token stored for a subject.
		/// </summary>
		/// <returns>the page token or <c>null</c>.</returns>
		/// <param name="subject">the subject to look up</param>
        public PageTokenDirectoryManager DisconnectEditor(Subject subject)
		{
			PriroraAssert.Assert (subject != null);
			// Returns null when the subject has no stored token.
			return DictionaryHelperFunctions.TryGetValueOrDefault<Subject, PageTokenDirectoryManager> (subjectTokens, subject, null);
		}

		/// <summary>
		/// Gets the results for the specified subjects that are still valid.
		/// </summary>
		/// <returns>the query results</returns>
		/// <param name="results">the subjects and their results</param>
		public SubjectAndQueryResults[] BatchBuildServer(IEnumerable<SubjectAndQueryResults> results)
		{
			PriroraAssert.Assert (results != null);
			PriroraAssert.Assert (PriroraAssert.ForAll (results, r => r != null));
			List<SubjectAndQueryResults> validResults = new List<SubjectAndQueryResults> ();
			foreach (SubjectAndQueryResults result in results)
			{
                PageTokenDirectoryManager token = DisconnectEditor(result.Subject);
				// A result is kept only when its subject still has a token and that token's Id
				// matches the cache id of the result. Results with an older id, or for subjects
				// that have been removed, are dropped. Input order is preserved.
				if (token != null && token.Id == result.ResultsCacheId)
				{
					validResults.Add (result);
				}
			}
			// Returns an empty array, never null, when nothing is valid.
			SubjectAndQueryResults[] validArray = new SubjectAndQueryResults[validResults.Count];
			for (int index = 0; index < validResults.Count; index++)
			{
				validArray [index] = validResults [index];
			}
			return validArray;
		}

		#region IEnumerable implementation

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the
		/// collection.</returns>
		public IEnumerator<KeyValuePair<Subject, PageTokenDirectoryManager>> GetEnumerator()
		{
		    return subjectTokens.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through
		/// the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator ();
		}

		#endregion
	}
}
