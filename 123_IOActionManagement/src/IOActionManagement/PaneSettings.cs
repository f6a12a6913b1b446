using System;

namespace IOActionManagement
{
	/// <summary>
	/// Event arguments that carry only the ID of the input action a pane should edit.
	/// </summary>
	public class PaneSettings : EventArgs
	{
		#region Private

		readonly int queryID;

		#endregion Private

		#region Construction, destruction

		public PaneSettings(int queryID)
		{
			this.queryID = queryID;
		}

		#endregion Construction, destruction

		#region Public

		/// <summary>
		/// ID of the input action to make setting for.
		/// </summary>
		public int AttachFile { get { return queryID; } }
		#endregion Public
	}
}
