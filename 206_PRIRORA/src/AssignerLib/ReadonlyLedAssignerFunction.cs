using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>AssignerFunction instance that provides a single LED value as an output and is not an AssignableControl input.</summary>
	public class ReadonlyLedAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>Initialise a new instance of this class.</summary>
		public ReadonlyLedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
										   LedValueEventArgs initialValue, string[] legends = null,
										   LedColourType baseColour = LedColourType.ColourRed)
			: base(name, regularity, regular, index,
				   DisplayAs.Led, initialValue,
				   InputValidity.XXXXXdisabled, OutputValidity.XXXXXenabled,
				   DisplayUnits.Absolute, baseColour)
		{
			// When legends is null, no legends are added rather than an empty set.
			if (legends != null)
			{
				AddLegends(legends);
			}
		}

		/// <summary>Initialise a new instance of this class.</summary>
		public ReadonlyLedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, 
										   LedStatus initialValue = LedStatus.LedOff, string[] legends = null,
										   LedColourType baseColour = LedColourType.ColourRed)
			: this(name, regularity, regular, index, initialValue.ToLedValueEventArgs(), legends, baseColour)
		{
		}

		/// <summary>Input handler for this class - we ignore such inputs.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		/// <summary>Update all connected controls with the new LED status.</summary>
		public void SendLedStatusToDisplays(LedStatus ledStatus)
		{
			// Each call sends to all connected controls and replaces the value that newly
			// connected controls receive.
			SendToDisplays(ledStatus.ToLedValueEventArgs());
		}
	}
}
