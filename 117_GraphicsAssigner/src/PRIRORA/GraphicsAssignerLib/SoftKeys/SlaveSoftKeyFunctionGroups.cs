/*
 * Wires soft key replace and rename updates from the assigner into the base manager's per-slot
 * state. The constructor creates, for every valid soft key group and each of its slot indices, two
 * AutoEventAssignerControl listeners. Their DisplayChanged events route into ReplaceFunction or
 * RenameFunctionSlot, which store the change and push it to registered IReplaceFunction holders.
 * The most recently constructed instance is exposed statically.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
	public class SlaveSoftKeyFunctionGroups: BaseSoftKeyFunctionGroupManager
	{
		#region Constructor

		public SlaveSoftKeyFunctionGroups()
		{
			RegisterFunctionsForReplacement();
			// Set only after registration, so TheInstance asserts during the constructor; a later
			// construction replaces this reference.
			_thisInstance = this;
		}

		#endregion

		#region Public Properties

		public static SlaveSoftKeyFunctionGroups TheInstance
		{
			get
			{
				PriroraAssert.Assert( _thisInstance != null );
				return _thisInstance;
			}
		}

		#endregion

		#region Private Methods

		//called in the constructor above, to setup the Assigner.TheAssigner with soft key (which we listen to)
		private void RegisterFunctionsForReplacement()
		{
			foreach( var group in SoftKeyGroupIdUtils.ValidSoftKeyGroups )
			{
				foreach( int slot in SoftKeyGroupIdUtils.SoftKeySlotIndices[group] )
				{
					var replaceref = new AutoEventAssignerControl( group + "_TrackSoftKeysReplacement", AssignerRegularity.PerSoftKey, 0, slot );
					// The foreach variable is fresh per iteration, so each handler keeps its own
					// group.
					replaceref.DisplayChanged += ( _, e ) => OnReplaceDisplayChanged( e, group );

					Assigner.TheAssigner.AssignByName( replaceref, group + "_SoftKeysReplacementUpdate", AssignerRegularity.PerSoftKey, 0, slot, AssignerFunctionLocation.Here );

					var renameref = new AutoEventAssignerControl( group + "_TrackSoftKeysRename", AssignerRegularity.PerSoftKey, 0, slot );
					renameref.DisplayChanged += ( _, e ) => OnRenameDisplayChanged( e, group );

					Assigner.TheAssigner.AssignByName( renameref, group + "_SoftKeysRenameUpdate", AssignerRegularity.PerSoftKey, 0, slot, AssignerFunctionLocation.Here );
				}
			}
		}

		private void OnReplaceDisplayChanged( ValueEventArgs e, SoftKeyGroupId group )
		{
			if( e is SoftKeyReplaceFunctionValueEventArgs a )
			{
				ReplaceFunction( group, a.Index, a.Item, a.ReapplyFunctions );
			}
		}

		private void OnRenameDisplayChanged( ValueEventArgs e, SoftKeyGroupId group )
		{
			if( e is SoftKeyRenameFunctionSlotValueEventArgs args )
			{
				// A null Name removes the slot's rename, so the default label returns.
				RenameFunctionSlot( group, args.Index, args.Name );
			}
		}
		#endregion

		#region Static Members
		private static SlaveSoftKeyFunctionGroups _thisInstance;
		#endregion
	}
}
