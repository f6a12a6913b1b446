using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Broadcast
{
	/// <summary>
	/// The effects slot's assignment: shows the text its function displays (the path the selected
	/// effects slot is assigned to). Written from its callers, 064's effect content and effects
	/// containers, which make it and build its control ("FXSlotAssignment").
	/// </summary>
	public class AssignmentViewModel : AssignerControlViewModel
	{
		private string assignment = string.Empty;

		/// <summary>The assignment the function displays; empty until it displays one.</summary>
		public string Assignment
		{
			get { return assignment; }
			private set
			{
				if (value == assignment)
					return;
				assignment = value;
				OnPropertyChanged("Assignment");
			}
		}

		protected override void HandleDisplay(ValueEventArgs valueEventArgs)
		{
			var textArgs = valueEventArgs as TextValueEventArgs;
			if (textArgs != null)
				Assignment = textArgs.TxtValue ?? string.Empty;
		}
	}
}
