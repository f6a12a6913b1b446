using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Automation
{
	/// <summary>
	/// Show or Hide the Details window.
	/// </summary>
	public class ShowSceneDetailsFunction : BoolGenericFunction
	{
		/// <summary>
		/// The details window is shown by default.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;

		/// <summary>
		/// Build the objects into the Assigner.
		/// </summary>
		public ShowSceneDetailsFunction( string name, AssignerRegularity regularity, int regular, int index )
			: base( defaultValue, false )
		{
			// Three labels for the switch, running from short to long; the value is stored in the
			// show file under the miscellaneous project item.
			SetFunctions( new SwitchGenericAssignerFunction( name, regularity, regular, index, new[] { "ShDt", "ShDtls", "Show Details" }, this ),
				new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.Misc ),
				new NoGenericGrouping( this ) );
		}

		/// <summary>
		/// No hardware here to update; the switch function shows the state.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
	}
}
