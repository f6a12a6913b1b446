/*
 * Mutable event data that holds the previous and the new input/output address pair; both stay null
 * until set through their properties.
 */
namespace RehearseMode
{
	using System;
	using PRIRORA.RehearseMode;

	sealed class PathIOChangedEventArgs : EventArgs
	{
		private ActionScopeMethodTree oldPathIO;
		private ActionScopeMethodTree newPathIO;
		
		public PathIOChangedEventArgs ()
		{
		}
		
		public ActionScopeMethodTree OldPathIO
		{
			get { return this.oldPathIO; }
			set { this.oldPathIO = value; }
		}
	
		public ActionScopeMethodTree NewPathIO
		{
			get { return this.newPathIO; }
			set { this.newPathIO = value; }
		}
	}
}
