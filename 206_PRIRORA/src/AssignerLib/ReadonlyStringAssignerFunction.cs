using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single string with a XXXXXdisable/enable-able input.</summary>
	public class ReadonlyStringAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>Initialise a new instance of this class.</summary>
		public ReadonlyStringAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string initialString, string[] legends = null)
			: base(name, regularity, regular, index,
				   DisplayAs.Text, new TextValueEventArgs(initialString),
				   InputValidity.XXXXXdisabled, OutputValidity.XXXXXenabled,
				   DisplayUnits.Absolute, LedColourType.ColourRed)
		{
			if (legends != null)
			{
				AddLegends(legends);
			}
		}

		/// <summary>Input handler for this class - we ignore input onto this function.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		/// <summary>Updates all connected controls with the new string.</summary>
		public void SendValue(string newString)
		{
			SendToDisplays(new TextValueEventArgs(newString));
		}
	}
}
