/*
 * Supplies a single menu node, built on each call, that exposes the MIDI event reset function as
 * an external-screen soft key.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class DriveTypeLineContext : ConditionServiceLineContext
	{
		#region Public Functions

		public DriveTypeLineContext()
		{
		}

		public MenuListNode NavigateDirectory()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset", AssignerRegularity.ExternalScreen));
		}

		#endregion
	}
}
