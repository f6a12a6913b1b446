/*
 * Integer assigner function that passes every int input value to a caller-supplied action.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
	public class EventIntAssignerFunction : IntAssignerFunction {
        private readonly Action<int> action;

        /// <summary>
        /// A null initialValue gives the base no initial value; the bounds default to the full int
        /// range.
        /// </summary>
        public EventIntAssignerFunction(
            string name,
            AssignerRegularity regularity, int regular, int index,
            Action<int> action,
            DisplayAs displayAs = DisplayAs.DisplayAsInt,
            int? initialValue = default,
            int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
            : base(name, regularity, regular, index, displayAs, initialValue.HasValue ? new IntValueEventArgs(initialValue.Value) : null, minValue, maxValue) {
            this.action = action;
        }

        protected override void IntInput(IntValueEventArgs e) {
            action(e.IntValue);
        }
    }
}
