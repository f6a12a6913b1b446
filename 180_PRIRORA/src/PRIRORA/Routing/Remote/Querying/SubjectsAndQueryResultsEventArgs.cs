using System;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// Carries the results a query session refreshed or removed.
	/// </summary>
	public class SubjectsAndQueryResultsEventArgs : EventArgs
	{
		public SubjectsAndQueryResultsEventArgs(SubjectAndQueryResults[] subjectsAndQueryResults)
		{
			SubjectsAndQueryResults = subjectsAndQueryResults;
		}

		public SubjectAndQueryResults[] SubjectsAndQueryResults { get; private set; }
	}
}
