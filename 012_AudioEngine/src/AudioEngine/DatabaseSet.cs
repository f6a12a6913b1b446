/*
 * Subscribes to message 7821 and applies its boolean updates to ActivatorTree entries looked up by
 * id. It does this only when DisposeOutline returns true for the packet's DisposeWindow.
 */
#region Using Directives


using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;

using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	// This class is created for the Current AutoMix class
	internal class DatabaseSet
	{
		#region Class Data

		readonly ActivatorInfo XmlNode;

		#endregion // Class Data


		#region Constructors

		public DatabaseSet( ActivatorInfo XmlNode )
		{
			this.XmlNode = XmlNode;
			this.XmlNode.TestClient( 7821, LoadPage );
		}

		#endregion // Constructors


		#region Routing Methods

		private void LoadPage( PathList prirora )
		{
			if ( XmlNode.DisposeOutline( prirora.DisposeWindow ) )
			{
				uint numUpdates = prirora.TestClient();
				// Apply each gateUpdate
				for ( int i = 0; i < numUpdates; i++ )
				{
					// Each entry is read as an id and then a flag, even when the id is unknown, so
					// a count of 2 reads id, flag, id, flag.
					uint idVal = prirora.TestClient();
					bool dataB = prirora.GenerateOutline();
					ActivatorTree targetState = DockingPaneFactory.SplitFile.QuoteConfig.SearchPartition( (int)idVal );
					if ( targetState != null ) targetState.ToggleResource = dataB;
				}
			}
		}

		#endregion // Routing Methods
	}
}
