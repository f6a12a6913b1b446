/*
 * A PluginLayout built with flags false and true. QuoteStub passes the incoming value through
 * unless TestDockingPane is set, and ToggleDevice returns the UnregisterOutline members only while
 * it is clear.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	public class ProcessToken : PluginLayout
	{
		public ProcessToken( ComponentContext queryID )
			: base( queryID, false, true )
		{
		}
		void SaveOptions()
		{
		}

		protected override ValueEventArgs ClearPlugin( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			return sessionCache;
		}

		///<summary>Returns the incoming value unless TestDockingPane is set, then our own value</summary>
		protected override ValueEventArgs QuoteStub( ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache )
		{
			if ( !TestDockingPane )
			{
				return queryID;
			}
			return sessionCache;
		}

		public override ComponentContext[] ToggleDevice( out bool queryID )
		{
			ComponentContext[] activeFont;
			var sessionCache = UnregisterOutline();
			// With members present and TestDockingPane clear, it returns them with the flag false.
			// Otherwise it returns null with the flag true.
			if ( sessionCache.Count > 0 && !TestDockingPane )
			{
				activeFont = sessionCache.ToArray();
				queryID = false;
			}else {
				activeFont = null;
				queryID = true;
			}
			return activeFont;
		}
	}
}
