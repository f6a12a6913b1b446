using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// General routines for working with GPI I/O.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Updates a list of GPIO path states, based on GPI input actions.
		/// </summary>
		/// <param name="statesToUpdate">GPIO path states to update.</param>
		/// <param name="inputStates">GPI input state changes.</param>
		/// <returns>Sequence of updated GPI states.</returns>
		public static List<Gpi> UpdateFrom(this List<Gpio> statesToUpdate, IEnumerable<Gpio> inputStates)
		{
			// Only states that actually differ are reported, so an empty or all-unchanged input
			// yields an empty list, never null.
			var changedStates =
				new List<Gpi>();

			// Merge the state change list with the input state changes.
			foreach (var stateUpdate in inputStates.WhereNotNull())
			{
				// Current GPI number.
				var gpiNum = stateUpdate.Number - 1;

				// Lookup the state update for the current GPI number and update the state on
				// change.
				if (gpiNum < statesToUpdate.Count && statesToUpdate[gpiNum].Status != stateUpdate.Status)
				{
					// Numbers are 1-based: GPI 3 lands at index 2. A number of 0 or less gives a
					// negative index, which throws.
					statesToUpdate[gpiNum] = stateUpdate;

					// Anything other than Closed, including Unknown, is reported as Open.
					var newState =
						stateUpdate.Status == Gpio.State.Set ? Gpi.State.RisingEdge : Gpi.State.FallingEdge;

					// The reported number is the incoming one, not the list index.
					changedStates.Add(new Gpi(stateUpdate.Number, newState));
				}
			}

			return changedStates;
		}

		/// <summary>
		/// Updates a list of GPIO path states, based on GPI input actions.
		/// </summary>
		/// <param name="statesToUpdate">GPIO path states to update.</param>
		/// <param name="stateIndex">Zero-index of the state with which to update the
		/// corresponding GPI number.  Not the number of the GPIO itself.</param>
		/// <param name="inputActivity">GPI input state acitivty.</param>
		/// <param name="inputNumber">GPI number of input action.</param>
		/// <returns>Changed GPI state (with corresponding number) if a change occurred; null
		/// otherwise.</returns>
		public static Gpi UpdateAtIndexFromActivity(
			this List<Gpio> statesToUpdate,
			int stateIndex,
			GpiCollection inputActivity,
			int inputNumber
		)
		{
			// A destination leg beyond the state list is ignored rather than throwing; a negative
			// index is not caught here.
			if (statesToUpdate.Count <= stateIndex)
			{
				return null;
			}

			// When several entries share the number, only the first non-null one is used.
			var action =
				inputActivity.GpiList.WhereNotNull().FirstOrDefault(
					gpi => gpi.Number == inputNumber
				);

			if (action == null)
			{
				return null;
			}

			var newState =
				action.Status == Gpi.State.RisingEdge ? Gpio.State.Set : Gpio.State.NotSet;

			// Returning null for an unchanged state lets callers skip raising events on repeats.
			if (statesToUpdate[stateIndex].Status == newState)
			{
				return null;
			}

			// The stored and reported number is derived from the index, so index 0 becomes GPI 1
			// whatever input number fed it.
			var gpiNum = stateIndex + 1;
			statesToUpdate[stateIndex] = new Gpio(gpiNum, newState);

			return new Gpi(gpiNum, action.Status);
		}
	}
}
