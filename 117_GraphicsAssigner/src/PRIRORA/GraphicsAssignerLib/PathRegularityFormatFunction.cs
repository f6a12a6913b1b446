/*
 * Displays the label of a regularity, short or long according to the constructor flag. Assigning
 * SelectedRegularity sends a new label only when the value differs, and the initial text is the
 * PerChan short label.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
	public class PathRegularityFormatFunction : AssignerFunction
	{
		readonly bool useLongLabel;
	    /// <summary>
	    /// Starts at the enum's default value, so assigning that same value first sends nothing.
	    /// </summary>
	    AssignerRegularity selectedRegularity;

		public PathRegularityFormatFunction(string name, bool longLabel)
			: base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.PerChan)), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			useLongLabel = longLabel;
		}

		public AssignerRegularity SelectedRegularity
		{
			set
			{
				if(selectedRegularity != value)
				{
					selectedRegularity = value;
					UpdateDisplay();
				}
			}
		}

		/// <summary>
		/// Input is ignored; the label changes only through SelectedRegularity.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		void UpdateDisplay()
		{
			var aLabel = useLongLabel ? AssignerRegularityHelper.LongLabel(selectedRegularity) : AssignerRegularityHelper.Label(selectedRegularity);
			SendToDisplays(new TextValueEventArgs(aLabel));
		}
	}
}
