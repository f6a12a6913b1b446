using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>Holds a shared BuilderHelper that collects snapshots and passes them on.</summary>
	public static class DatabaseHelper
	{
		/// <summary>The only member data of the static class.</summary>
		static readonly BuilderHelper<StubTree> queryID;
		static DatabaseHelper()
		{
			// One helper is shared by every caller for the lifetime of the app domain.
			queryID = new BuilderHelper<StubTree>();
		}
		/// <summary>Registers a name with the shared helper and deprecates it in the Assigner</summary>
		///<param name="queryID">Display name to register</param>
		///<param name="activeFont">Parent Regularity, optional</param>
		// ReSharper disable UnusedMember.Global
		public static void AttachFile( string queryID, System.Nullable<AssignerRegularity> activeFont = default( System.Nullable<AssignerRegularity> ) )
		{
			// ReSharper restore UnusedMember.Global
			SnapshotStorageGenericStorage.ViewBookmark( DatabaseHelper.queryID, queryID, activeFont );
			// The name is deprecated in the assigner after it is registered with the shared
			// helper.
			Assigner.TheAssigner.DepricateName( queryID );
		}

		private class StubTree : ReferenceQueue
		{
			private System.Collections.Generic.List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> uriHandle;

			/// <summary>Stores a snapshot for us to publish</summary>
			/// <param name="activeFont">Snapshot to store</param>
			public void SearchComponent( int queryID, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeFont )
			{
				// The list is created lazily on the first snapshot.
				if (uriHandle == null) uriHandle = new System.Collections.Generic.List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
				uriHandle.Add( activeFont );
			}

			/// <summary>Passes the stored snapshots on</summary>
			public void UncheckRegistry( int queryID, MenuItemInfo activeFont, System.Collections.Generic.List<DomainProvider> sessionCache )
			{
				// Nothing is passed on when no snapshot was stored.
				if (uriHandle == null || uriHandle.Count == 0 )
					return;
				activeFont.SortVector( uriHandle );
			}
		}
	}
}
