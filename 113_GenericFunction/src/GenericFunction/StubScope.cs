/*
 * Follows the same per-key order as BuilderHelper but for SymbolEditor types. AttachFile creates
 * the T0, ReduceSelection passes each snapshot to its DeployCommand, and PublishClient calls its
 * AttachFile with the list, then removes the entry.
 */
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>Keeps one T0 per MenuItemInfo and forwards calls to it.</summary>
	public class StubScope<T0> : ContextStream where T0 : SymbolEditor, new()
	{
		private readonly System.Collections.Generic.Dictionary<MenuItemInfo, T0> queryID =
			new System.Collections.Generic.Dictionary<MenuItemInfo, T0>();
		/// <param name="queryID"></param>
		public void AttachFile( MenuItemInfo queryID )
		{
			// ReSharper disable LocalVariableHidesMember
			this.queryID.Add( queryID,   default( T0 ) == null
							? new T0()
							: default( T0 ) );
			// ReSharper restore LocalVariableHidesMember
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException if the MenuItemInfo was never attached or has
		/// already been published.
		/// </summary>
		public void ReduceSelection( MenuItemInfo queryID, int activeFont, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento sessionCache )
		{
			this.queryID[queryID].DeployCommand( activeFont, sessionCache );
		}

		public void PublishClient( MenuItemInfo queryID, int activeFont, System.Collections.Generic.List<DomainProvider> sessionCache )
		{
			this.queryID[queryID].AttachFile( activeFont, queryID, sessionCache );
			this.queryID.Remove( queryID );
		}
	}

}
