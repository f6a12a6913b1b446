using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single nullable int output value with a XXXXXdisable/enable-able input.</summary>
	public class ReadonlyNullableIntAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>Initialise a new instance of this class.</summary>
		public ReadonlyNullableIntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
												   int? initialValue,
												   LedColourType baseColour = LedColourType.ColourRed)
			: base(name, regularity, regular, index,
				   DisplayAs.NullableInteger,
				   new NullableIntValueEventArgs(initialValue),
				   InputValidity.XXXXXdisabled, OutputValidity.XXXXXenabled,
				   DisplayUnits.Absolute,
				   baseColour)
		{
		}

		/// <summary>Input call.  This derivative simply ignores all input calls.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		/// <summary>Call this method to update all connected controls.</summary>
		public void SendValue(int? newValue)
		{
			// A null newValue is sent as a real null display value, not ignored, and becomes the
			// value given to newly connected controls.
			SendToDisplays(new NullableIntValueEventArgs(newValue));
		}
	}
}
