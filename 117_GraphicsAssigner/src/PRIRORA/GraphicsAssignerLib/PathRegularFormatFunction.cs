/*
 * Displays a display number for a selected regularity/regular pair as text. The number is looked
 * up in the path number map viewer when the selection is set and when the map changes for the
 * selected regularity. Text is sent only when the number differs from the last one. A number of -1
 * shows the default text.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.GraphicsAssignerLib
{
	public class PathRegularFormatFunction : AssignerFunction
	{
		readonly string formatString;
		readonly string defaultText;
	    /// <summary>
	    /// -1 means no number. Because it starts at -1, a first lookup that also returns -1 sends
	    /// nothing, and the base default text stays shown.
	    /// </summary>
	    int displayNumber = -1;
        AssignerRegularity selectedRegularity;
        int selectedRegular;

		public PathRegularFormatFunction(string name, string format, string defaultValue)
			: base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs(defaultValue), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			formatString = format;
			defaultText = defaultValue;
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
		}

		/// <summary>
		/// Input is ignored; this function only displays.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		public void SetSelectedRegularityRegular(AssignerRegularity regularity, int regular)
		{
			selectedRegularity = regularity;
			selectedRegular = regular;
			UpdateDisplay();
		}

		void OnMapChanged(object sender, AssignerRegularityEventArgs e)
		{
			// Map changes for other regularities cannot change the number, so they are skipped.
			if(e.Regularity == selectedRegularity)
				UpdateDisplay();
		}

		void UpdateDisplay()
		{
			var aDisplayNum = PathNumMapViewer.TheViewer.GetDisplayNumber(selectedRegularity, selectedRegular);
			if(displayNumber == aDisplayNum)
				return;
			displayNumber = aDisplayNum;
			// With format "{0}" and number 12 the text is "12". With -1 the default text, such as
			// "-", is sent.
			SendToDisplays(displayNumber != -1 ? new TextValueEventArgs(string.Format(formatString, displayNumber)) : new TextValueEventArgs(defaultText));
		}
	}
}
