using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
	/// <summary> Defines a function that requests that all attention LEDs be cleared. </summary>
	public class GlobalClearAllAttentionLedsFunction : AssignerFunction
	{
		/// <summary> The default value of this function. </summary>
	  public static readonly LedValueEventArgs DefaultValue = LedValueEventArgs.Off;

		/// <summary> The Legends supported by this function. </summary>
		public static readonly string[] Legends = new[] { "AtCA", "Clear All Att" };

		/// <summary>
		/// Single shared instance; the constructor is private so every registration lands in one
		/// list.
		/// </summary>
		private static readonly GlobalClearAllAttentionLedsFunction defaultInstance = new GlobalClearAllAttentionLedsFunction();
		/// <summary>
		/// Card location and index are both zero because this function is common to the whole
		/// redundancy set, not to one card.
		/// </summary>
		private GlobalClearAllAttentionLedsFunction() : base(
			"ClearAllAttentionLeds",
			AssignerRegularity.RedundancyCommon,
			0, 0,
			DisplayAs.LedMomentary, DefaultValue, InputValidity.Discrete, OutputValidity.Discrete, DisplayUnits.None)
		{
			AddLegends(Legends);
		}

		/// <summary> Gets the singleton instance. </summary>
		public static GlobalClearAllAttentionLedsFunction Instance
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Filled from any thread by registration and read while clearing, so every access takes
		/// the lock on this list.
		/// </summary>
		private readonly List<BoolGenericFunction> attentionLedFunctions = new List<BoolGenericFunction>();
		/// <summary> Registers a <see cref="BoolGenericFunction"/> as an LED function to be cleared by this function. </summary>
		/// <param name="boolGenericFunction"> The Boolean generic function. </param>
		public void RegisterAttentionLedsClearingFunction(BoolGenericFunction boolGenericFunction)
		{
			lock (attentionLedFunctions) { attentionLedFunctions.Add(boolGenericFunction); }
		}

		/// <inheritdoc />
		protected override void Input(ValueEventArgs e)
		{
			// Inputs other than switch events are ignored without error.
			var switchValueEventArgs = e as SwitchValueEventArgs;
			if (switchValueEventArgs == null)
				return;

			var setValue = switchValueEventArgs.SwitchValue;
      // Both Top and Unset trigger a clear, so press and release each clear the LEDs.
      if (setValue == SwitchEventType.Top || setValue == SwitchEventType.Unset)
				ClearAllAttentionLeds();
		}

		/// <summary> Clears the attention leds. </summary>
		public void ClearAllAttentionLeds()
		{
      // Every registered function receives True; what True means is decided by each registered
      // function.
      var svea = BoolValueEventArgs.True;
			// Holding the lock while calling SetValue keeps registrations from changing the list
			// mid-loop.
			lock (attentionLedFunctions)
			{
				foreach (var function in attentionLedFunctions)
          function.SetValue(svea);
			}
		}
	}
}
