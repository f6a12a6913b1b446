using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.AssignerGroups
{
	/// <summary>
	/// Super class for all objects that'll generate the groups of assignable control AspectProvider.
	/// </summary>
	public abstract class AspectProvider
	{
		/// <summary>
		/// Runs once before any static member is used, so the per-colour dictionaries below are
		/// filled before any caller can read them.
		/// </summary>
		static AspectProvider()
		{
			// One entry is added per value of LedColourType, so each dictionary always has a key
			// for every colour.
			foreach (LedColourType colour in (LedColourType[])Enum.GetValues(typeof(LedColourType)))
			{
				bodgeLedFunctions.Add(colour, new ReadonlyLedAssignerFunction("Bodge" + colour, AssignerRegularity.WHOLLY, 0, 0,
					new LedValueEventArgs(LedStatus.On, colour, LedColourType.Red), null));
				// The real function keeps a fixed value of 0 within a range of 0 to 1, so a
				// control bound to it never changes level.
				ReadonlyRealAssignerFunction realFunction = new ReadonlyRealAssignerFunction("Bodge" + colour + "Real", AssignerRegularity.WHOLLY, 0, 0,
					DisplayAs.Level, 0d, 0d, 1d);
				bodgeRealFunctions.Add(colour, realFunction);
				// The base colour and input validity are set after the function is added to the
				// dictionary, so a reader takes the same instance either way.
				realFunction.SetBaseColour(colour, true);
				realFunction.SetInputValidity(InputValidity.NotInputSource, true);
			}
			bodgeBacklitFunction = new BacklitFunction();
		}

		/// <summary>
		/// Constructs an instance of the ConstructAspect provider, preparing itself to configure a custom set of groups.
		/// </summary>
		protected AspectProvider()
		{
		}

		/// <summary>
		/// Called to Rebuild the light groups to customize to the firmware
		/// </summary>
		protected abstract void BuildControlGroups();

		/// <summary>
		/// Called to Rebuild the display AspectProvider to customize to the firmware
		/// </summary>
		/// <remarks>Will Rebuild some control AspectProvider, which will need to be become new assignable referent</remarks>
		protected abstract void BuildFunctionGroups();

		/// <summary>
		/// Called to Rebuild the input groups to customize to the firmware.
		/// </summary>
		/// <remarks>That is, button, keys but NOT LEDs</remarks>
		protected virtual void BuildSelectionFunctions()
		{
		}

		/// <summary>
		/// Called to Rebuild 'Helper' AspectProvider, LEDs that are simple, static, always-the-same approach to the active control AspectProvider
		/// </summary>
		protected virtual void BuildHelperFunctions()
		{
		}

		/// <summary>
		/// Returns LEDs, one per colour, which are bodged to always be lit in that colour.
		/// </summary>
		public static Dictionary<LedColourType, AssignerFunction> InsertMenuItem => bodgeLedFunctions;

		/// <summary>
		/// Returns read-only real valued functions, one per colour.
		/// </summary>
		public static Dictionary<LedColourType, AssignerFunction> DetachBitmap => bodgeRealFunctions;

		/// <summary>
		/// Returns the bodged backlit LED function.
		/// </summary>
		public static AssignerFunction RebuildConfig => bodgeBacklitFunction;

		/// <summary>
		/// Placeholder backlit LED. It is fixed off, and it is neither an input source nor an
		/// output source.
		/// </summary>
		private class BacklitFunction : AssignerFunction
		{
			internal BacklitFunction()
				: base("BodgeBacklit", AssignerRegularity.WHOLLY, 0, 0, DisplayAs.Led,
					LedValueEventArgs.Off, InputValidity.NotInputSource, OutputValidity.NotOutputSource,
					DisplayUnits.OnOff, LedColourType.Red, true)
			{
			}

			/// <summary>
			/// Input is ignored so that nothing can change this placeholder's state.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
			}
		}

		/// <summary>
		/// Control Id used as the sender of 'none' requests.
		/// </summary>
		public static readonly NetworkFunctionId childUrl = new NetworkFunctionId("No Function", AssignerRegularity.WHOLLY, 0, 0, AssignerFunctionLocation.Local);

		/// <summary>
		/// Function Id representing an LED that is always on.
		/// </summary>
		public static readonly NetworkFunctionId userDataID = new NetworkFunctionId("LedOn", AssignerRegularity.WHOLLY, 0, 0, AssignerFunctionLocation.Local);

		/// <summary>
		/// Function Id representing an LED that is always off.
		/// </summary>
		public static readonly NetworkFunctionId categoryID = new NetworkFunctionId("LedOff", AssignerRegularity.WHOLLY, 0, 0, AssignerFunctionLocation.Local);

		/// <summary>
		/// Retrieves a range of controls that does nothing, bound to specific controls.
		/// </summary>
		/// <param name="regularity">The regularity of the control AspectProvider to be generated.</param>
		/// <param name="bank">The bank of controls</param>
		/// <param name="startControl">The first control index to generate</param>
		/// <param name="endControl">The last control index to generate</param>
		/// <returns>Enumerable over all the required controls</returns>
		/// <remarks>If endControl is null, only the start control is generated.</remarks>
		protected static IEnumerable<StubLoader> DisconnectSymbol(AssignerRegularity regularity, int bank, int startControl = 0, int? endControl = null)
		{
			// The range is built lazily, so controls are only created when the result is
			// enumerated, and again on each enumeration.
			ControlRangeScope shared = new ControlRangeScope();
			shared.regularity = regularity;
			shared.bank = bank;
			// The count is endControl - startControl + 1, so both ends are included. For example,
			// 2 to 5 gives 4 controls. If endControl is below startControl - 1, the count is
			// negative and Enumerable.Range throws.
			return Enumerable.Range(startControl, endControl.HasValue ? 1 + endControl.Value - startControl : 1).Select(shared.CreateControl);
		}

		/// <summary>
		/// Retrieves a range of controls that does nothing, bound to specific controls.
		/// </summary>
		/// <param name="regularity">The regularity of the control AspectProvider to be generated.</param>
		/// <param name="startBank">The first bank of controls (may be null)</param>
		/// <param name="endBank">The last bank of controls (may be null)</param>
		/// <param name="startControl">The index of the first control in each bank</param>
		/// <param name="endControl">The index of the last control in each bank (may be null)</param>
		/// <returns>Enumerable over all controls</returns>
		protected static IEnumerable<StubLoader> DisconnectSymbol(AssignerRegularity regularity, int? startBank = null, int? endBank = null, int startControl = 0, int? endControl = null)
		{
			BankRangeScope togglescope = new BankRangeScope();
			togglescope.regularity = regularity;
			togglescope.startControl = startControl;
			togglescope.endControl = endControl;
			// A null bank bound falls back to the regularity's own first or last bank.
			int _start_bank = startBank ?? AssignerRegularityHelper.Min(togglescope.regularity);
			int _end_bank = endBank ?? AssignerRegularityHelper.Max(togglescope.regularity);
			// The bank count includes both ends. For example, banks 1 to 3 give 3 banks, each
			// expanded by the single-bank overload.
			int _banksCount = (1 + _end_bank - _start_bank);
			return Enumerable.Range(_start_bank, _banksCount).SelectMany(togglescope.CreateBank);
		}

		/// <summary>
		/// Retrieves a range of controls that provides nothing relevant, bound to specific controls.
		/// </summary>
		/// <param name="regularity">The regularity of the control AspectProvider to be generated.</param>
		/// <param name="bank">The bank of controls</param>
		/// <param name="startControl">The first control index to generate</param>
		/// <param name="endControl">The last control index to generate</param>
		/// <returns>Enumerable over all the required controls</returns>
		/// <remarks>If endControl is null, only the start control is generated.</remarks>
		protected static IEnumerable<ConnectionTable> InsertConfig(AssignerRegularity regularity, int bank, int startControl = 0, int? endControl = null)
		{
			TableControlRangeScope shared = new TableControlRangeScope();
			shared.regularity = regularity;
			shared.bank = bank;
			// This mirrors the single-bank stub range, but yields ConnectionTable entries. The
			// count includes both ends, and it is lazy.
			return Enumerable.Range(startControl, endControl.HasValue ? 1 + endControl.Value - startControl : 1).Select(shared.CreateControl);
		}

		/// <summary>
		/// Retrieves a range of controls that always provide nothing relevant, bound to specific controls.
		/// </summary>
		/// <param name="regularity">The regularity of the control AspectProvider to be generated.</param>
		/// <param name="startBank">The first bank of controls (may be null)</param>
		/// <param name="endBank">The last bank of controls (may be null)</param>
		/// <param name="startControl">The index of the first control in each bank</param>
		/// <param name="endControl">The index of the last control in each bank (may be null)</param>
		/// <returns>Enumerable over all controls</returns>
		/// <remarks>If startBank or endBank is null, the first or last bank of the regularity is used, respectively.</remarks>
		protected static IEnumerable<ConnectionTable> InsertConfig(AssignerRegularity regularity, int? startBank = null, int? endBank = null, int startControl = 0, int? endControl = null)
		{
			TableBankRangeScope toggleset = new TableBankRangeScope();
			toggleset.regularity = regularity;
			toggleset.startControl = startControl;
			toggleset.endControl = endControl;
			int _start_bank = startBank ?? AssignerRegularityHelper.Min(toggleset.regularity);
			int _end_bank = endBank ?? AssignerRegularityHelper.Max(toggleset.regularity);
			// The bank count includes both ends, as in the stub overload. For example, banks 0 to
			// 1 give 2 banks.
			int _banksCount = (1 + _end_bank - _start_bank);
			return Enumerable.Range(_start_bank, _banksCount).SelectMany(toggleset.CreateBank);
		}

		/// <summary>
		/// Groups are keyed by entry count, so callers asking for the same count share one group
		/// instance.
		/// </summary>
		private static readonly Dictionary<int, MenuStream> noFunctionGroups = new Dictionary<int, MenuStream>();

		/// <summary>
		/// Returns a cached group holding the given number of 'no function' entries.
		/// </summary>
		/// <param name="count">The number of entries in the group</param>
		/// <returns>The group</returns>
		protected static MenuStream SearchComponent(int count)
		{
			MenuStream _testControl;
			// The lock makes check-then-add atomic, so two threads cannot build and add the same
			// count twice. Dictionary.Add would throw on a duplicate key.
			lock (noFunctionGroupsLock)
			{
				if (!noFunctionGroups.TryGetValue(count, out _testControl))
				{
					_testControl = new MenuStream("NoFunctionsGroup" + count, AssignerRegularity.WHOLLY, 0, 0);
					// Each slot is filled with the "No Function" id. A count of zero or less gives
					// an empty group, which is still cached.
					for (int i = 0; i < count; i++) _testControl.FindMenu(childUrl);
					noFunctionGroups.Add(count, _testControl);
				}
			}
			return _testControl;
		}

		private static readonly Dictionary<LedColourType, AssignerFunction> bodgeLedFunctions = new Dictionary<LedColourType, AssignerFunction>();

		private static readonly Dictionary<LedColourType, AssignerFunction> bodgeRealFunctions = new Dictionary<LedColourType, AssignerFunction>();

		private static readonly AssignerFunction bodgeBacklitFunction;

		/// <summary>
		/// Causes the AssignerFunction to rebuild its control AspectProvider.
		/// </summary>
		public void RemoveSymbol()
		{
			// The steps run in a fixed order: helpers, then control groups, function groups and
			// selection functions. A subclass may depend on groups built by an earlier step.
			BuildHelperFunctions();
			BuildControlGroups();
			BuildFunctionGroups();
			BuildSelectionFunctions();
		}

		private static object noFunctionGroupsLock = new object();

		/// <summary>
		/// The scope classes hold the range arguments, so the lazy Select and SelectMany can build
		/// entries after the factory methods return.
		/// </summary>
		private sealed class ControlRangeScope
		{
			public AssignerRegularity regularity;

			public int bank;

			public StubLoader CreateControl(int control)
			{
				return new StubLoader(regularity, bank, control);
			}
		}

		private sealed class BankRangeScope
		{
			public AssignerRegularity regularity;

			public int startControl;

			public int? endControl;

			public IEnumerable<StubLoader> CreateBank(int bank)
			{
				return AspectProvider.DisconnectSymbol(regularity, bank, startControl, endControl);
			}
		}

		private sealed class TableControlRangeScope
		{
			public AssignerRegularity regularity;

			public int bank;

			public ConnectionTable CreateControl(int control)
			{
				return new ConnectionTable(regularity, bank, control);
			}
		}

		private sealed class TableBankRangeScope
		{
			public AssignerRegularity regularity;

			public int startControl;

			public int? endControl;

			public IEnumerable<ConnectionTable> CreateBank(int bank)
			{
				return AspectProvider.InsertConfig(regularity, bank, startControl, endControl);
			}
		}
	}
}
