using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
namespace ViewModel
{
	/// <summary>
	/// These provide/define lists of AssignerTargFunction's used in toolboxes.
	/// </summary>
	internal class ReferenceEventArgsToolboxSite : DeviceTableToolboxSite
	{



		#region Variables

        /// <summary>
        /// Number of racks.
        /// </summary>
		int nRacks;

        /// <summary>
        /// Number of slots per rack.
        /// </summary>
        int nSlotsPerRack;

		#endregion //Variables

		public ReferenceEventArgsToolboxSite()
		{
            InitialiseRackCounts();
		}

		#region Toolbox landmarks

		/// <summary>
		/// Builds FX Slot Select with one page per rack and NSlotsPerRack keys on each. If the rack
		/// counts were never set, the pages have no slots.
		/// </summary>
		public MenuListNode UnregisterAssembly()
		{
			MenuListNode sourceBranch = ToggleDomain("FX Slot Select");
			for (int rackIndex = AssignerRegularityHelper.Min(AssignerRegularity.EffectRack); rackIndex <= AssignerRegularityHelper.Max(AssignerRegularity.EffectRack); ++rackIndex)
			{
				MenuListNode rackPage = ToggleDomain("Rack " + rackIndex);
				for (int slotIndex = 1; slotIndex <= nSlotsPerRack; ++slotIndex)
				{
					// Slot IDs interleave across racks. With 6 racks, rack 2 slot 3 gives 2 + 6 *
					// 2 = 14, and rack 1 slot 1 gives 1.
					int routingID = rackIndex + nRacks * (slotIndex - 1);
					rackPage.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + slotIndex, "GoToEffectRacksAndSelectSlot", AssignerRegularity.DspSlot, routingID, 0, AssignerFunctionLocation.Global, false,"Rack " + rackIndex)));
				}
				sourceBranch.AddChild(rackPage);
			}
			return sourceBranch;
		}

		#endregion //Toolbox landmarks
		/// <summary>
		/// A family that is neither Live nor Broadcast leaves both counts at 0. If both flags were
		/// set, the Broadcast values would win because they are assigned last.
		/// </summary>
		private void InitialiseRackCounts()
		{
			if (Options.Options.IsLiveFamily)
			{
				NRacks = 6;
                NSlotsPerRack = 16;
			}

			if (Options.Options.IsBroadcastFamily)
			{
                NRacks = 8;
				NSlotsPerRack = 12;
			}

		}

		// Number of racks.
		/// <summary>
		/// Gets or sets nRacks.
		/// </summary>
		public int NRacks
		{
			get { return nRacks; }
			private set { nRacks = value; }
		}

		// Number of slots per rack.
		/// <summary>
		/// Gets or sets nSlotsPerRack.
		/// </summary>
		public int NSlotsPerRack
		{
			get { return nSlotsPerRack; }
			private set { nSlotsPerRack = value; }
		}

    }
}
