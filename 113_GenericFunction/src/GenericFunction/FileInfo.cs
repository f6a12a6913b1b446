/*
 * A PluginLayout whose ClearPlugin and QuoteStub both hand back their third argument unchanged,
 * and whose ToggleDevice reports the members from NavigateSolution.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	public class FileInfo : PluginLayout
	{
		public FileInfo( ComponentContext queryID, bool activeFont = true, bool sessionCache = false)
			: base( queryID, activeFont, sessionCache /*Default parameters*/ )
		{
		}
		protected override ValueEventArgs ClearPlugin( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache; //This does nothing at the moment, so return our own value
		}
		/// <summary>Returns our own value</summary>
		protected override ValueEventArgs QuoteStub( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache;
		}

		/// <summary>
		/// Always sets the out flag to true. An empty member list gives null rather than an empty
		/// array.
		/// </summary>
		public override ComponentContext[] ToggleDevice( out bool queryID )
		{
			queryID = true;
			var members = NavigateSolution();
			return members.Count > 0 ? members.ToArray() : null;
		}
	}
}
