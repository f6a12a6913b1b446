using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
	/// <summary>
	/// The "no function" function, used to indicate an unassigned control.
	/// </summary>
	internal class ConfigServerLayout : AssignerFunction
	{
		/// <summary>
		/// Built on the no-function id with no input, no output and unknown display settings, so a
		/// control holding it takes part in no traffic.
		/// </summary>
		internal ConfigServerLayout()
			: base(CommonFunctionIds.NoFunctionId,
			DisplayAs.Unknown,
			null,
			InputValidity.NoInput,
			OutputValidity.NoOutput,
			DisplayUnits.Unknown,
			LedColourType.Unknown,
			true)
		{
		}

		/// <summary>
		/// Input is dropped so that a control with nothing assigned ignores what it is sent.
		/// </summary>
		protected internal override void Input(ValueEventArgs e)
		{
			/* deliberately does nothing */
		}
	}
}
