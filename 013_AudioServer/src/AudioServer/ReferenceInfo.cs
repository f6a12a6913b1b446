/*
 * A real-valued knob setting built like MenuItemSettings, but starting at 0.0 and with 10.0 rather
 * than 0.0 as its third base argument; it saves to the showfile under Monitoring, and each
 * UpdateHardware call forwards to PrintXmlFile on the supplied BitmapInfo.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ ReferenceInfo
	/// <summary>
	/// PFL input level control.
	/// </summary>
	internal class ReferenceInfo : RealGenericFunction
	{ // {{{ ...

		/// <summary>
		/// Shared static start value; it differs from the -10000.0 passed as the second base
		/// argument, unlike in MenuItemSettings, where the two match.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);
		private static readonly string[] nextUri = new string[2] { "PFL", "PFL Input" };
		private readonly BitmapInfo valuesToken;

		/// <summary>
		/// Create an instance.
		/// </summary>
		public ReferenceInfo(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowCount, -10000.0, 10.0, -85.0, double.NaN, false)
		{
			valuesToken = activeNames;
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
				new NoGenericGrouping(this));
		}

		private void DeployAssistant()
		{
		}

		/// <summary>
		/// The GUI needs update due to a hardware change callback.
		/// </summary>
		protected override void UpdateHardware()
		{
			valuesToken.PrintXmlFile();
		}
	} // }}}
} // }}}
