/*
 * Enum generic function that exposes SwapMode as a string display with three labels of increasing
 * length. The default is Bank on the broadcast family and Tile otherwise. It is set up with
 * NoGenericStorage and NoGenericGrouping helpers.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Swap
{
	public class SwapModeFunction : EnumGenericFunction<SwapMode>
	{
		private static readonly EnumValueEventArgs<SwapMode> PresetSwapValue = EnumValueEventArgs<SwapMode>.GetEnumValueEventArgs(SwapMode.Tile);
		private static readonly EnumValueEventArgs<SwapMode> BankSwapValue = EnumValueEventArgs<SwapMode>.GetEnumValueEventArgs(SwapMode.Bank);
		/// <summary>
		/// Static initializers run in textual order, so the two values above must stay declared
		/// first or this would read null.
		/// </summary>
		private static readonly EnumValueEventArgs<SwapMode> DefaultValue = Options.Options.IsBroadcastFamily ? BankSwapValue : PresetSwapValue;

		public SwapModeFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(DefaultValue)
		{
			SetFunctions(new EnumGenericAssignerFunction<SwapMode>(name, regularity, regular, index, new[]{"SwpM", "SwpMde", "Swap Mode"}, this, DisplayAs.DisplayAsString),
				             new NoGenericStorage(this), new NoGenericGrouping(this));
		}

		/// <summary>
		/// Nothing is pushed to hardware; SwapManager reacts to mode changes through its own
		/// control.
		/// </summary>
		protected override void UpdateHardware()
		{
			
		}
	}
}
