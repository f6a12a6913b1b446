using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;

namespace GraphicsAssigner
{
	/// <summary>
	/// Tracks which tile each TileIdCalledToScreen control shows and moves the SpillInfo stub to
	/// the tile that matches this group id.
	/// </summary>
	internal class AspectEditorDatabaseEditor
	{
		/// <summary>
		/// Keyed by control index 1..MaxChannelViews, valued by the tile id last reported by that
		/// control.
		/// </summary>
		private readonly Dictionary<int, int> tilesCalledToScreen = new Dictionary<int, int>();
		private readonly object tilesLock = new object();
		private readonly int groupId;
		private readonly AssignerControl spillControl;
		private IAssignerLayer layer;
		private string layerName;

		public AspectEditorDatabaseEditor(int groupId)
		{
			this.groupId = groupId;
			//Control created for keeping track of spilled layers
			AutoEventAssignerControl spillAssignerControl =
				new AutoEventAssignerControl("GroupAssignerSpillHelper.SpillInfo", AssignerRegularity.Common, 0, 0);
			spillAssignerControl.DisplayChanged += this.OnSpillInfoChanged;
			this.spillControl = spillAssignerControl;

			// Starts at 1 so each control index equals the layer index it is assigned to.
			for (int i = 1; i <= UISizes.MaxChannelViews; i++)
			{
				AutoEventAssignerControl tileCalledToScreenCtrl =
					new AutoEventAssignerControl("GroupAssignerSpillHelper.TileCalledToScreen",
						AssignerRegularity.Common, 0, i);
				tileCalledToScreenCtrl.DisplayChanged += this.OnTileCalledToScreenChanged;
				Assigner.TheAssigner.AssignByName(tileCalledToScreenCtrl,
					"TileIdCalledToScreen", AssignerRegularity.Layer, 0, i, AssignerFunctionLocation.Local);
			}

		}

		/// <summary>
		/// Must be called before spills can act; until then OnSpillInfoChanged does nothing because
		/// the layer is null.
		/// </summary>
		public void SortStream(IAssignerLayer layer, string layerName)
		{
			this.layer = layer;
			this.layerName = layerName;
		}


		/// <summary>
		/// Assigns or reassigns stubs
		/// </summary>
		/// <param name="tileIndex"></param>
		private void AssignSpillStub(int? tileIndex)
		{
			// A tile index assigns the stub by name to that group instance; null removes any
			// assignment.
			if (tileIndex != null)
			{
				Assigner.TheAssigner.AssignByName(this.spillControl,
					"SpillInfo", AssignerRegularity.Group, 0, (int)tileIndex, AssignerFunctionLocation.Local);
			}
			else
			{
				Assigner.TheAssigner.AssignById(this.spillControl, CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.NoneAssigned);
			}
		}

		/// <summary>
		/// Eventhandler for keeping track of the TileIdCalledToScreen->GroupLV
		/// input on the group. TileIdCalledToScreen is not an real function and will not
		/// trigger an subscription using the assigner. This event handler is used for
		/// emulating real functions to trigger layer visualization updates through the
		/// spill command. Can only handle one TileIdCalledToScreen function.
		/// </summary>
		/// <param name="sender">AssignerControl that sent the event (TileIdCalledToScreen)</param>
		/// <param name="e">IntValueEventArgs holding the tile called to screen</param>
		private void OnTileCalledToScreenChanged(object sender, ValueEventArgs e)
		{
			AssignerControl caller = sender as AssignerControl;
			IntValueEventArgs intEventArgs = e as IntValueEventArgs;
			if (caller == null)
			{
				PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
			}
			else if (intEventArgs == null)
			{
				PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e);
			}
			else
			{
				int key = caller.Index;
				lock (tilesLock)
				{
					this.tilesCalledToScreen[key] = intEventArgs.IntValue;
				}
			}
			// Runs even after a rejected sender or value, recomputing from the stored entries.
			this.UpdateSpillStub();
		}

		/// <summary>
		/// Compared the TileIdCalledToScreen of all group instances with the id
		/// of the group. If an TileIdCalledToScreen is found to match the group, it is
		/// subscribed to SpillInfo so that it can keep track of the spilled layer. The stub
		/// is removed from all other groups. This method should be called after a events that
		/// changed the system state.
		/// </summary>
		private void UpdateSpillStub()
		{
			int? attributeTempCache = null;
			lock (tilesLock)
			{
				foreach (var tileDictionaryEntry in this.tilesCalledToScreen)
				{
					// Dictionary order is not defined, so if several tiles carry this group id any
					// one of them may win.
					if (tileDictionaryEntry.Value == this.groupId)
					{
						attributeTempCache = tileDictionaryEntry.Key;
						break;
					}
				}
			}
			AssignSpillStub(attributeTempCache);
		}

		/// <summary>
		/// Eventhandler for the SpillInfo->Group command
		/// </summary>
		private void OnSpillInfoChanged(object sender, ValueEventArgs e)
		{
			LayerPositionValueEventArgs layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
			if (layerPositionValueEventArgs == null)
				return;

			// Only spill info for this helper's own layer name is acted on; a layer that is not a
			// SpillingLayer is left alone.
			if (this.layerName == layerPositionValueEventArgs.LayerName)
			{
				if (this.layer != null)
				{
					// Spill it
					SpillingLayer warper = this.layer as SpillingLayer;
					if (warper != null)
					{
						warper.Spill(layerPositionValueEventArgs.LayerIndex);
					}
				}
			}
		}
	}
}
