/*
 * Wires up the small-screen path display. It builds a focus-path-displayed function from three
 * console function ids. A path selector then chooses between "MasterSelectedPath" as path A and
 * "FocusFaderPath" as path B, with "FocusPathDisplayed" as the selector. Two formatters turn the
 * chosen path into a regular number and a regularity label. An auto-event control listens to the
 * selector's output and pushes each new regularity/regular into both formatters.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib
{
	public class SmallScreenPathSelectorAssigner
	{
		public static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(SmallScreenPathSelectorAssigner), SourceLevels.Information);

		readonly MultiplePathSelectorFunction selectedPathFunction;
		readonly PathRegularFormatFunction regularFormatFunction;
		readonly PathRegularityFormatFunction regularityFormatFunction;

		public SmallScreenPathSelectorAssigner()
		{
			// Every id here uses PerConsole, regular 0, index 0 and location Here.
			const int Index = 0;
			var aMasterModeFunctionId = new NetworkFunctionId("FocusLockMode", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here);
			var aSelectedFaderLockStateFunctionId = new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here);
			var aSelectFocusFaderSetupModeOnFunctionId = new NetworkFunctionId("SelectFocusFaderSetupModeOn", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here);

			// The selector in the next statement assigns a control by id to a function named
			// "FocusPathDisplayed", and this creates it first.
			var aFocusPathDisplayedFunction = new FocusPathDisplayedAssignerFunction("FocusPathDisplayed", aMasterModeFunctionId, aSelectedFaderLockStateFunctionId, aSelectFocusFaderSetupModeOnFunctionId);
			selectedPathFunction = new MultiplePathSelectorFunction("SmallScreenSelectedPath",
			 new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here),
			 new NetworkFunctionId("FocusFaderPath", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here),
			 new NetworkFunctionId("FocusPathDisplayed", AssignerRegularity.PerConsole, 0, Index, AssignerFunctionLocation.Here));

			// "{0}" shows the bare number and "-" shows when there is none. The false flag gives
			// short regularity labels.
			regularFormatFunction = new PathRegularFormatFunction("SmallScreenPathShortFormatRegular", "{0}", "-");
			regularityFormatFunction = new PathRegularityFormatFunction("SmallScreenPathShortFormatRegularity", false);
			var aAutoEventAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
			aAutoEventAssignerControl.DisplayChanged += OnSelectedPathChanged;
			// Binding to the selector's own id means this control receives whatever the selector
			// sends to its displays.
			Assigner.TheAssigner.AssignById(aAutoEventAssignerControl, selectedPathFunction.Id);
		}

		void OnSelectedPathChanged(object sender, ValueEventArgs e)
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
			// The regular formatter always looks the number up again, while the regularity
			// formatter sends only when the regularity changes.
			var aData = e as RegularityRegularValueEventArgs;
			if (aData != null)
			{
				regularFormatFunction.SetSelectedRegularityRegular(aData.Regularity, aData.Regular);
				regularityFormatFunction.SelectedRegularity = aData.Regularity;
			}
		}
	}
}
