/*
 * Keeps one T0 per MenuItemInfo. AttachFile creates it, ReduceSelection passes snapshots to it,
 * and PublishClient hands it the list and then drops the entry, so each key needs that order of
 * calls.
 */
using PRIRORA.GenericFunctionLib;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>This is more or less a  Regularity for multireference creation.</summary>
	public class BuilderHelper<T0> : MethodSerializer where T0 : ReferenceQueue, new()
	{
		private readonly Dictionary<MenuItemInfo, T0> queryID = new Dictionary<MenuItemInfo, T0>();

		/// <summary>
		/// Dictionary.Add throws if the same MenuItemInfo is attached twice. For a reference-type
		/// T0 the default is null, so a fresh T0 is built.
		/// </summary>
		public void AttachFile( MenuItemInfo queryID )
		{
			// ReSharper disable LocalVariableHidesMember
			this.queryID.Add( queryID, default( T0 ) == null
										   ? new T0()
										   : default( T0 ) );
			// ReSharper restore LocalVariableHidesMember
		}

		public void ReduceSelection( MenuItemInfo queryID, int activeFont, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento sessionCache )
		{
			this.queryID[queryID].SearchComponent( activeFont, sessionCache );
		}

		public void PublishClient( MenuItemInfo queryID, int activeFont, List<DomainProvider> sessionCache )
		{
			this.queryID[queryID].UncheckRegistry( activeFont, queryID, sessionCache );
			// Removing the entry afterwards means a second publish for this key throws.
			this.queryID.Remove( queryID );
		}
	}
}
