/*
 * Declares a status assigner function shown as a cue navigator, with integer units, no LED colour
 * and both input and output allowed. It keeps the CueManager passed to it and sends all other
 * settings to the base constructor.
 */
using PRIRORA.Severity;
using PRIRORA.AudioServer.Remote;
using PRIRORA.AssignerLib;
using PRIRORA.CommandInterpreterLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.LargeFormat;
using PRIRORA.Utils.Prirora.Display;

namespace PRIRORA.AudioServer.CueAutomation
{
	internal class CueNavigatorDisplayAssignerFunction : AssignerFunction
	{
		private readonly CueManager m_cueManager;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CueNavigatorDisplay");

		public CueNavigatorDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, CueManager cueManager)
			: base(name, regularity, regular, index, DisplayAs.CueNavigator, null, InputValidity.Can, OutputValidity.Can, DisplayUnits.Integer, LedColourType.None, DisplayPurpose.Status, true)
		{
			m_cueManager = cueManager;
		}
	}
}
