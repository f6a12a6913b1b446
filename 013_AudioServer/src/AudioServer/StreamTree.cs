/*
 * Lets a leg follow another leg's input routing. legLinks maps a follower leg to the leg it
 * follows. legInputSlots records the last input slot routed to each leg. MakeInputRoute stores the
 * slot and routes every leg that resolves to that leg. RemoveWindow relinks one leg and routes it
 * at once to its new leader's slot. SelectDeployment drops entries for legs no longer in range.
 * Both dictionaries are guarded by syncLock; base routing calls are made outside that lock.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;

namespace AudioServer
{
	class StreamTree : ServerResolver
	{
		private readonly Dictionary<int, int> legInputSlots = new Dictionary<int, int>();
		private readonly Dictionary<int, int> legLinks = new Dictionary<int, int>();

		private readonly object syncLock = new object();

		#region CONSTRUCTOR

		public StreamTree(int activeDisplayNum, AddinDictionary.ActionDesigner activeChangeCallback, MenuItemEditor activePage)
			: base(activeDisplayNum, activeChangeCallback, activePage)
		{

		}
		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// A leg with no link follows itself. For example, with links {2→0}, leg 2 resolves to 0
		/// and leg 1 to 1.
		/// </summary>
		private int GetLinkedLeg(int index)
		{
			int result;
			lock (syncLock)
			{
				if (!legLinks.TryGetValue(index, out result))
				{
					result = index;
				}
			}

			return result;
		}

		private int GetLegInputSlot(int index)
		{
			int result;
			lock (syncLock)
			{
				if (!legInputSlots.TryGetValue(index, out result))
				{
					// A leg that has never been routed falls back to SILENCE.
					result = FixedRoutes.SILENCE;
				}
			}

			return result;
		}
		#endregion

		#region PUBLIC METHODS

		public override bool MakeInputRoute(int inputSlot, int leg = 0)
		{
			bool result = true;

			lock (syncLock)
			{
				legInputSlots[leg] = inputSlot;
			}

			// Route every leg that follows this leg
			int numLegs = NumLegs();
			// Links resolve one level only. For example, with links {2→0}, MakeInputRoute(5, 0)
			// routes legs 0 and 2 to slot 5, but a leg linked to 2 is not routed.
			for (int hl = 0; hl < numLegs; hl++)
			{
				if (GetLinkedLeg(hl) == leg)
				{
					// The &= means one failed route makes the result false, while the remaining
					// legs are still routed.
					result &= base.MakeInputRoute(inputSlot, hl);
				}
			}

			return result;
		}

		public void RemoveWindow(int index, int allActionsIndex)
		{
			int? inputSlot = default;

			lock (syncLock)
			{
				// ignore if remapping to itself
				if (GetLinkedLeg(index) != allActionsIndex && index < NumLegs())
				{
					legLinks[index] = allActionsIndex;
					// The new leader's last recorded slot, or SILENCE if it was never routed, is
					// what this leg is routed to.
					inputSlot = GetLegInputSlot(allActionsIndex);
				}
			}

			if (inputSlot.HasValue)
			{
				base.MakeInputRoute(inputSlot.Value, index);
			}
		}
		#endregion

		#region OVERRIDDEN BASE CLASS METHODS
		protected override void SelectDeployment()
		{
			int numLegs = NumLegs();

			// Remove any links at or above the leg count
			lock (syncLock)
			{
				foreach (int index in legInputSlots.Keys.Where(leg => leg >= numLegs).ToArray())
				{
					legInputSlots.Remove(index);
				}

				// Links whose key or target leg is out of range are removed, so those legs fall
				// back to following themselves.
				foreach (int index in legLinks.Where(link => link.Key >= numLegs || link.Value >= numLegs).Select(link => link.Key).ToArray())
				{
					legLinks.Remove(index);
				}
			}
		}
        #endregion
    }
}
