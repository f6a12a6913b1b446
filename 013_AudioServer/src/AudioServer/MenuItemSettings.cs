/*
 * A real-valued knob setting whose starting value is -10000.0, kept in the showfile under the
 * Monitoring item type; the constructor wires a linear knob assigner displayed as a real number,
 * and each UpdateHardware call forwards to CloneIcon on the supplied BitmapInfo.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ MenuItemSettings
	/// <summary>
	/// PFL Level control.
	/// </summary>
	internal class MenuItemSettings : RealGenericFunction
	{ // {{{ ...

		/// <summary>
		/// Static start value shared by all instances; the same -10000.0 is also passed as the
		/// second base constructor argument.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(-10000.0);
		private static readonly string[] nextUri = new string[3] { "PFL", "PFL Lvl", "PFL Level" };
		private readonly BitmapInfo valuesToken;

		/// <summary>
		/// Create an instance.
		/// </summary>
		public MenuItemSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowCount, -10000.0, 0.0, -85.0, double.NaN, false)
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
			valuesToken.CloneIcon();
		}
	} // }}}
} // }}}
