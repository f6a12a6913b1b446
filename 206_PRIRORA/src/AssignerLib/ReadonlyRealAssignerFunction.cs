using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction provides for a single real number value with a XXXXXdisable/enable-able input.</summary>
	public class ReadonlyRealAssignerFunction : RealAssignerFunction
	{
		/// <summary>Initialise a new instance of this class.</summary>
		/// <param name="name">The name to give to this function.</param>
		/// <param name="regularity">The regularuity for this function.</param>
		/// <param name="regular">The regular that this function is in.</param>
		/// <param name="index">The index of this function in its regular.</param>
		/// <param name="displayAs">How to display the value.</param>
		/// <param name="initialValue">The initial value this function has.</param>
		/// <param name="minValue">The minimum value the user can specify.</param>
		/// <param name="maxValue">The maximum value the user can specify.</param>
		public ReadonlyRealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs,
											double initialValue, double minValue, double maxValue, string[] legends = null)
			: base(name, regularity, regular, index, displayAs,
				   initialValue, minValue, maxValue,
				   double.NaN, double.NaN,
				   InputValidity.XXXXXdisabled, DisplayUnits.Absolute)
		{
			// Legends are optional; null leaves the function without any.
			if (legends != null)
			{
				AddLegends(legends);
			}
		}

		/// <summary>Input handler for this class - we ignore such inputs.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		/// <summary>Call this method to change the value displayed.</summary>
		public void SendValue(double newValue)
		{
			// The value is sent without clamping to minValue or maxValue.
			SendToDisplays(new RealValueEventArgs(newValue));
		}
	}
}
