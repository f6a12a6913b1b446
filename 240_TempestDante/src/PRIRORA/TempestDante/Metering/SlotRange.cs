/*
 * Holds a fixed number of meter slot numbers and raises NumbersChanged whenever the list is
 * replaced. The count is set once. The internal setter rejects longer lists and pads shorter ones
 * with zeros, which mark a position as having no slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.Metering
{
	/// <summary>
	/// Represents a range of meter slot numbers.
	/// </summary>
	public sealed class SlotRange
	{
		readonly uint count;
		IEnumerable<int> numbers;

		public SlotRange(uint count)
		{
			this.count = count;
			Numbers = Enumerable.Repeat(0, (int)this.count);
		}

		public IEnumerable<int> Numbers
		{
			get { return numbers; }
			internal set
			{
				var newSlots = value.ToArray();
				if (newSlots.Length > Count)
					throw new ArgumentException("Too many meter slot numbers provided");

				// For example, with Count 4 and input {7, 8}, Numbers becomes {7, 8, 0, 0}.
				numbers = newSlots.Length != Count
					? newSlots.Concat(Enumerable.Repeat(0, (int)Count - newSlots.Length))
					: newSlots;

				OnNumbersChanged();
			}
		}

		public event EventHandler NumbersChanged;

		public uint Count
		{
			get { return count; }
		}

		void OnNumbersChanged()
		{
			NumbersChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
