using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single enumeration value with a XXXXXdisabled input.</summary>
	public class ReadonlyEnumAssignerFunction<TEnum> : EnumAssignerFunction<TEnum> where TEnum : struct
	{
		/// <summary>Initialise a new instance of this class.</summary>
		public ReadonlyEnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
											TEnum initialValue)
			: base(name, regularity, regular, index, initialValue, null)
		{
			// This disables input after the base has been built enabled. Passing true is the
			// second argument that SetInputValidity takes.
			SetInputValidity(InputValidity.XXXXXdisabled, true);
		}

		/// <summary>Input handler for this class - we ignore such inputs.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}
	}
}
