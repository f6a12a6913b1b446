/*
 * Builds an "FX Slot Select" menu with one submenu per effects rack, each listing that rack's
 * slots. The rack and slot layout it uses is fixed once in the constructor from the product family
 * options.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class DeploymentSettingsConditionSet : FunctionCollectionConditionSet
	{
		private int rackCount;
		private int slotsPerRack;

		public DeploymentSettingsConditionSet()
		{
			InitialiseRackLayout();
		}

		public int NRacks
		{
			get { return rackCount; }
			private set { rackCount = value; }
		}

		public int NSlotsPerRack
		{
			get { return slotsPerRack; }
			private set { slotsPerRack = value; }
		}

		/// <summary>
		/// If both family flags are set, the broadcast layout wins because it is applied second. If
		/// neither is set, both counts stay 0 and every rack menu is empty.
		/// </summary>
		private void InitialiseRackLayout()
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

		public MenuListNode OrderMenu()
		{
			MenuListNode slotSelectMenu = AttachStub("FX Slot Select");
			for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.iFX56ST); rack <= AssignerRegularityHelper.Max(AssignerRegularity.iFX56ST); rack++)
			{
				MenuListNode rackMenu = AttachStub("Rack " + rack);
				for (int slot = 1; slot <= NSlotsPerRack; slot++)
				{
					// Slots are numbered across racks: with 8 racks, rack 2 slot 3 gives 2 + 8 * 2
					// = 18.
					int slotRegular = rack + NRacks * (slot - 1);
					rackMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + slot, "GoToEffectRacksAndSelectSlot", AssignerRegularity.iFX56SLT, slotRegular, 0, AssignerFunctionLocation.MeterRoutingOrSelectedInputAutomaticPage, false, "Rack " + rack)));
				}
				slotSelectMenu.AddChild(rackMenu);
			}
			return slotSelectMenu;
		}
	}
}
