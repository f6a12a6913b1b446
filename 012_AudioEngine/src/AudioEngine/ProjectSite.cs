/*
 * Display-only assigner function, one per card port, that pushes a single version row built from a
 * name, current and required numbers, status text and an active flag. Input does nothing, matching
 * InputValidity.None. Numbers are formatted with the invariant culture. A required value of 0
 * shows as a blank, and a current value of 0 sends an empty list instead of a row.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace AudioEngine
{
	internal sealed class ProjectSite : AssignerFunction
	{
		public ProjectSite(PluginList plugin)
			: base("External151CardVersionData",
					   AssignerRegularity.Processor,
					   AssignerRegularityHelper.ToRegular(AssignerRegularity.Processor, plugin.BlacklightPortIndex),
					   0,
					   DisplayAs.VersionNameFunction,
					   null,
					   InputValidity.None,
					   OutputValidity.FeedbackOnly,
					   DisplayUnits.None,
					   LedColourType.None,
					   true
					  )
		{
		}

		internal void OpenBitmap()
		{
			// Because current is 0, this sends an empty version list and the status text is not
			// shown.
			RegisterConnection("", 0, 0, "Error: No current version", false);
		}

		public void RegisterConnection(string display, uint current, uint required, string status, bool activeOutput)
		{
			var requiredString = required.ToString(CultureInfo.InvariantCulture);
			// Example: required 0 shows as an empty field rather than "0".
			if (0 == required)
			{
				requiredString = "";
			}

			VersionListValueEventArgs args;
			var regionValueEventArgsBootVersionString = current.ToString(CultureInfo.InvariantCulture);
			// Only a positive current version produces a row; 0 clears the list.
			if (current > 0)
			{
				args = new VersionListValueEventArgs(new []{new VersionData(display, regionValueEventArgsBootVersionString, requiredString, status, activeOutput, 0, 0, 0)});
			}
			else
			{								
				args = new VersionListValueEventArgs();				
			}

			SendToDisplays(args);
		}

		protected override void Input(ValueEventArgs input)
		{		
		}
	}
}
