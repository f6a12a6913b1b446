using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Helper class to allow selecting index for effect groups
	/// When combobox selection is changed it updates the command 
	/// SelectedIndex in the group the indexMode corresponds with
	/// without this class the firmware management instantiates
	/// multiple instances of this function and cause ambiguous connection
	/// </summary>
	internal class ControlAttributeDatabaseEditor : AssignerFunction
	{
		/// <summary>
		/// Input is invalid, so this function only outputs the selected index.
		/// </summary>
		public ControlAttributeDatabaseEditor(string groupName)
			: base(groupName + ".SelectedIndex", AssignerRegularity.Group, 0, 0, DisplayAs.PreviewFrame,
				null,
				InputValidity.Invalid,
				OutputValidity.Valid,
				DisplayUnits.None,
				LedColourType.Colour1, true)
		{
		}

		public int EditResource
		{
			set
			{
				// Each set sends the index to displays; there is no getter.
				this.SendToDisplays(new IntValueEventArgs(value));
			}
		}

		protected override void Input(ValueEventArgs e)
		{
			// Not used
		}
	}
}
