/*
 * Enum function made read-only: optional legends are added, input validity is switched off after
 * base construction, and input is ignored.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
	public class ReadonlyEnumAssignerFunction<TEnum> : EnumAssignerFunction<TEnum>
		where TEnum : struct, System.Enum {
		public ReadonlyEnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TEnum initialValue, string[] legends = null)
			: base(name, regularity, regular, index, initialValue) {
			if (legends != null) {
				AddLegends(legends);
			}
			// Overrides the InputValid that the base constructor set.
			SetInputValidity(InputValidity.InputInvalid, true);
		}

		protected internal override void Input(ValueEventArgs e) { }
	}
}
