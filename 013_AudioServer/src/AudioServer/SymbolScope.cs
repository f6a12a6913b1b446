using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace AudioServer
{
	/// <summary>
	/// Represents a dual Domain path with a master leg and a leg per Format
	/// </summary>
	class SymbolScope : IconContext
	{
		/// <summary>
		/// Maps from a leg to the input slot being fed to it
		/// </summary>
		private readonly Dictionary<int, int> variableAvailable = new Dictionary<int, int>();
		/// <summary>
		/// Maps from a path leg to the leg whose input it takes
		/// </summary>
		private readonly Dictionary<int, int> firstName = new Dictionary<int, int>();

		private readonly object nameEnabled = new object();

		public SymbolScope(int uniqueId, SelectionFactory mixWrapper, Package parent)
			: base(uniqueId, mixWrapper, parent)
		{
		}

		/// <summary>
		/// Looks up the leg whose input feeds a given leg.
		/// </summary>
		/// <returns>The chosen source leg, or the leg itself if none has been chosen dynamically.</returns>
		private int QuoteDomain(int leg)
		{
			// Legs with no chosen source feed themselves, so leg 2 with no entry resolves to 2.
			int sdLeg;
			lock (nameEnabled)
			{
				if (!firstName.TryGetValue(leg, out sdLeg))
					sdLeg = leg;
			}
			return sdLeg;
		}

		/// <summary>
		/// Looks up the input slot being fed to a given leg.
		/// </summary>
		/// <returns>The input slot, or <see cref="FixedRoutes.SILENCE"/> if no slot has been set.</returns>
		private int ViewTreeNode(int sourceLeg)
		{
			int mstLeg;
			lock (nameEnabled)
			{
				// A source leg that never had a slot set reads as silence.
				if (!variableAvailable.TryGetValue(sourceLeg, out mstLeg))
					mstLeg = FixedRoutes.SILENCE;
			}
			return mstLeg;
		}

		/// <summary>
		/// Sets the slot being fed to a leg and to every leg that takes its input.
		/// </summary>
		public override bool MakeInputRoute(int inputSlot, int leg = 0)
		{
			// Starts true and is ANDed per routed leg, so one failed route makes the whole call
			// report false.
			bool changed = true;
			lock (nameEnabled)
			{
				// The slot is stored under the lock but routes are made outside it, so the base
				// call never runs while holding it.
				variableAvailable[leg] = inputSlot;
			}
			for (int i = 0, c = NumLegs(); i < c; i++)
			{
				// Every leg sourced from this leg gets the same slot; if legs 1 and 3 take leg 0,
				// routing leg 0 also routes 1 and 3.
				if (QuoteDomain(i) == leg)
					changed &= base.MakeInputRoute(inputSlot, i);
			}
			return changed;
		}

		/// <summary>
		/// Sets the leg whose input is to be used for a given leg.
		/// </summary>
		public void SplitAspect(int leg, int sourceLeg)
		{
			int? slot = null;
			lock (nameEnabled)
			{
				// Relinking to the current source or to a leg past NumLegs() does nothing, so no
				// route is remade.
				if (QuoteDomain(leg) != sourceLeg && leg < NumLegs())
				{
					firstName[leg] = sourceLeg;
					// The lock is reentrant, so calling helpers that lock it again here does not
					// deadlock.
					slot = ViewTreeNode(sourceLeg);
				}
			}

			if (slot.HasValue)
				base.MakeInputRoute(slot.Value, leg);
		}

		/// <inheritdoc />
		protected override void DeletePackage()
		{
			int numLegs = NumLegs();
			lock (nameEnabled)
			{
				// remove all the floor ports off the end
				foreach (int i in variableAvailable.Keys.Where(i => i >= numLegs).ToArray())
					variableAvailable.Remove(i);
				foreach (int i in firstName.Keys.Where(i => i >= numLegs).ToArray())
					firstName.Remove(i);
			}
		}
	}
}
