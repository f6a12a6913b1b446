/*
 * Wires assigner functions and controls for bank, screen and effects-rack slot handling.
 * TemplateSet keeps one OptionsCollection control per AspectSite. Each control records a rack type
 * whenever it is prepared or displays a value, then calls back into its set through AttachContext.
 * SortReference later maps that recorded type to a group name through the supplied dictionary.
 * WindowInfo reloads two outline references whenever its QueueSet raises generatorToken, and
 * DisposeOutline uses them to rewrite incoming function ids; the other classes relay input and
 * display state between Gui, Screen and Outline controls for banks.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIConfig;

namespace GraphicsAssigner
{
	public class TemplateSet : StubSet
	{
		/// <summary>
		/// Creates one OptionsCollection per site in addin, all sharing one name built from sites
		/// and windows, so sites "A" and windows "B" give "InsertEffectSlotMonitor.A.B". Each
		/// control's id differs only by the site's Regularity and Regular. Dictionary.Add throws if
		/// addin holds two equal sites.
		/// </summary>
		public TemplateSet(AspectSite[] addin, NetworkFunctionId context, NetworkFunctionId propertyWords, string sites, string windows, FunctionGroupId sourceToken, Dictionary<EffectsRackType, string> controllerActivator)
			: base(addin, context, propertyWords, sites, windows, sourceToken)
		{
			this.rackGroups = controllerActivator;
			string name = "InsertEffectSlotMonitor." + sites + "." + windows;

			slotMonitors = new Dictionary<AspectSite, OptionsCollection>();
			foreach (var slot in addin)
				slotMonitors.Add(slot, new OptionsCollection(name, slot.Regularity, slot.Regular, 0, slot, this));
		}

		/// <summary>
		/// Maps a rack type to the group name that SortReference returns; it is held as passed in
		/// by the caller.
		/// </summary>
		private readonly Dictionary<EffectsRackType, string> rackGroups;
		private readonly Dictionary<AspectSite, OptionsCollection> slotMonitors;

		/// <summary>
		/// Returns the group for the rack type last recorded by the site's monitor control. With no
		/// monitor for the site it traces an error and returns null. With no recorded type, for
		/// example after an invalid prepare, it returns null silently. A type missing from
		/// rackGroups gives null and a traced error.
		/// </summary>
		protected override string SortReference(AspectSite site)
		{
			string slotMonitorGroupName = null;
			OptionsCollection slotMonitor;
			if (!slotMonitors.TryGetValue(site, out slotMonitor)) {
				nextPropStore.TraceEvent(TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", site.Regularity, site.Regular);
				return null;
			}
			EffectsRackType? rackType = slotMonitor.EffectType;
			if (rackType != null) {
				if (!rackGroups.TryGetValue(rackType.Value, out slotMonitorGroupName))
					nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to find group for rack type {0}.", rackType.Value);
			}
			return slotMonitorGroupName;
		}

		/// <summary>
		/// Points the site's monitor control at the FXRackSlotContent function of the given slot on
		/// Screen when slotId has a non-zero Regularity. A null slotId or a zero Regularity assigns
		/// NoFunctionId on Gui instead.
		/// </summary>
		protected override void CleanAddin(AspectSite site, EffectsRackSlotIdValueEventArgs slotId)
		{
			if (slotMonitors == null)
				return;

			OptionsCollection slotMonitor;
			if (!slotMonitors.TryGetValue(site, out slotMonitor)) {
				nextPropStore.TraceEvent(TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", site.Regularity, site.Regular);
				return;
			}
			OptionsCollection rackMonitor = slotMonitor;
			if (slotId != null && slotId.Regularity != 0)
				Assigner.TheAssigner.AssignById(rackMonitor, new FunctionId("FXRackSlotContent", slotId.Regularity, slotId.Regular, 0), AssignerFunctionLocation.Screen);
			else
				Assigner.TheAssigner.AssignById(rackMonitor, CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Gui);
		}

		/// <summary>
		/// Called by each OptionsCollection after it stores a new EffectType, passing its own site
		/// on to AttachNode.
		/// </summary>
		private void AttachContext(AspectSite site)
		{
			AttachNode(site);
		}

		/// <summary>
		/// Assigner control that tracks the rack type shown in one site's insert slot and reports
		/// each change back to the TemplateSet that created it.
		/// </summary>
		class OptionsCollection : AssignerControl
		{
			public OptionsCollection(string name, AssignerRegularity handlerLine, int prefixLine, int optionsLine, AspectSite site, TemplateSet monitor)
				: base(new ControlId(name, handlerLine, prefixLine, optionsLine))
			{
				dockingSite = site;
				templateSet = monitor;
			}

			private readonly TemplateSet templateSet;
			/// <summary>
			/// Last PrepareEventArgs received; Display ignores every value until a Prepare with
			/// Valid output has arrived.
			/// </summary>
			private PrepareEventArgs parameters;
			private readonly AspectSite dockingSite;

			/// <summary>
			/// Null means no usable rack type; it changes only through AddTreeNode.
			/// </summary>
			public EffectsRackType? EffectType { get; private set; }

			public override void Display(ValueEventArgs e)
			{
				// For non-assigned slots, this is called with OutputValidInvalid, SlotEffectValueEventArgs having EffectsRackType Unknown during input events.
				// For unknown units it is called with OutputValidityUnknown and ValueEventArgs.Unknown during prepare events.
				// Check OutputValidity in Prepare() instead.
				if (parameters == null || parameters.OutputValid != OutputValidity.Valid)
					return;

				EffectsRackSlotContentValueEventArgs typedValue = e as EffectsRackSlotContentValueEventArgs;
				// A value of any other type is traced and clears EffectType, so SortReference then
				// yields null for this site.
				if (typedValue == null) {
					nextPropStore.TraceEvent(TraceEventType.Error, 0, "SlotMonitorControl received unsupported value type {0} for control {1} {2}.", e.GetType(), Regularity, Regular);
					AddTreeNode(null);
					return;
				}
				
				AddTreeNode(typedValue.EffectsRackType);
			}

			/// <summary>
			/// Stores the arguments for Display to check. Any validity other than Valid clears
			/// EffectType at once, while a Valid prepare keeps the previous type until the next
			/// Display.
			/// </summary>
			public override void Prepare(PrepareEventArgs e)
			{
				parameters = e;
				if (e.OutputValid != OutputValidity.Valid)
					AddTreeNode(null);
			}

			/// <summary>
			/// The type is set before the owner is notified, so the new value is already visible
			/// when AttachContext runs.
			/// </summary>
			private void AddTreeNode(EffectsRackType? value)
			{
				EffectType = value;
				templateSet.AttachContext(dockingSite);
			}
		}
	}

	/// <summary>
	/// Rewrites function ids relative to two outline references that are reloaded each time the
	/// QueueSet given to the constructor raises generatorToken.
	/// </summary>
	public class WindowInfo : PartitionEventArgs
	{
		/// <summary>
		/// Sentinels for specialIndex in DisposeOutline: -1 takes the index from
		/// outlineKind.Regular, -2 takes that index and also prefixes the name with
		/// outlineKind.Regularity, and -3 only prefixes the name.
		/// </summary>
		public const int UseRegularIndex = -1;
		public const int UseRegularAndPrefixIndex = -2;
		public const int UsePrefixIndex = -3;
		/// <summary>
		/// Wildcards: an id with Regularity 0 or Regular -1 is rebuilt by DisposeOutline rather
		/// than returned unchanged, unless a switch case returns first.
		/// </summary>
		public const int AnyRegular = -1;
		public const AssignerRegularity AnyRegularity = 0;

		/// <summary>
		/// Both are set through LoadPage in SplitAspect; while either is null, DisposeOutline
		/// returns notRecognized.
		/// </summary>
		private RegularAndRegularity outlineUri;
		private RegularAndRegularity outlineKind;

		public WindowInfo(FunctionGroupId syncObject, QueueSet menuPoint)
			: base(syncObject)
		{
			menuPoint.generatorToken += new ComponentSet(SplitAspect);
		}

		/// <summary>
		/// Clears the references, reloads them and calls RegisterQueue, all inside the lock on
		/// GroupSite.handlerDisposed. The zoom point comes from FreeLine's Regularity and Regular.
		/// </summary>
		private void SplitAspect(TextFileTree makeIndex)
		{
			lock (GroupSite.handlerDisposed) {
				// Cleared first, so that if LoadPage throws before assigning them, DisposeOutline
				// sees null instead of values from the previous load.
				outlineUri = null;
				outlineKind = null;

				RegularAndRegularity zoomPoint = new RegularAndRegularity(FreeLine.Regularity, FreeLine.Regular);

				DialogContextServerLayout.LoadPage(makeIndex, zoomPoint, out outlineUri, out outlineKind);

				RegisterQueue();
			}
		}

		private static readonly NetworkFunctionId notRecognized =
			new NetworkFunctionId("No Function", AssignerRegularity.Unassigned, 0, 0, AssignerFunctionLocation.Gui);

		/// <summary>
		/// Maps a requested id to one relative to the loaded outline. Named queries may choose a
		/// new name and a sentinel index. The id is then rebuilt with newRegularity and newRegular,
		/// which default to outlineUri's values. For example, QueryPanLeftRightFunction() with
		/// RemovePlugin true becomes PanLeftRight with sentinel -2. Its index becomes
		/// outlineKind.Regular, and its name gets the text of outlineKind.Regularity as a prefix,
		/// so a regularity printed as X gives XPanLeftRight.
		/// </summary>
		protected override NetworkFunctionId DisposeOutline(NetworkFunctionId layerPosition)
		{
			if (outlineUri == null ||
				outlineKind == null)
				return notRecognized;

			string name = layerPosition.Name;
			int index = layerPosition.Index;
			AssignerRegularity newRegularity = outlineUri.Regularity;
			int newRegular = outlineUri.Regular;
			// specialIndex starts as the incoming Index, so an id whose own Index is -1, -2 or -3
			// is handled like a sentinel even when no case sets one.
			int specialIndex = layerPosition.Index;

			switch (layerPosition.Name) {
			case "QueryGainFunction()":
				// When ExtractQueue is false, the gain query is answered with the colour function
				// for outlineKind's Regularity on Gui, skipping the rebuild below.
				if (!RegistryManagerServerLayout.ExtractQueue(outlineKind.Regularity)) {
					// Colour mapped controls will have gone directly to GUI/Panner, not Screen/Programmer.
					FunctionId colourName = SymbolAttribute.GenerateDockingPane(ColourConstants.GetRegularityColour(outlineKind.Regularity));
					return new NetworkFunctionId(colourName, AssignerFunctionLocation.Gui);
				}
				name = "RouteGain";
				break;
			case "QueryRouteInFunction()":
				// ListStub false keeps a plain RouteIn with the incoming index, while true
				// switches to FaderGrouping indexed by outlineKind.Regular.
				if (!RegistryManagerServerLayout.ListStub(outlineKind.Regularity)) {
					// Not Assembler/Router.
					name = "RouteIn";
					break;
				}
				name = "FaderGrouping";
				specialIndex = -1;
				break;
			case "QueryPanLeftRightFunction()":
				if (!RegistryManagerServerLayout.RemovePlugin(outlineKind.Regularity))
					return notRecognized;
				name = "PanLeftRight";
				specialIndex = -2;
				break;
			case "QueryPanWidthFunction()":
				if (!RegistryManagerServerLayout.RemovePlugin(outlineKind.Regularity))
					return notRecognized;
				name = "PanWidth";
				specialIndex = -2;
				break;
			// Colour page pan queries keep their name but are pinned to OutlineProperty, Regular 0
			// and Index 0. They still come back unchanged when the incoming id has neither a
			// wildcard nor a sentinel index.
			case "Colour.PanPage.QueryPanLeftRightFunction()":
			case "Colour.GainPage.QueryPanLeftRightFunction()":
			case "Colour.PanPage.QueryPanWidthFunction()":
			case "Colour.GainPage.QueryPanWidthFunction()":
				if (!RegistryManagerServerLayout.RemovePlugin(outlineKind.Regularity))
					return notRecognized;
				newRegular = 0;
				newRegularity = AssignerRegularity.OutlineProperty;
				index = 0;
				break;
			default:
				break;
			}

			if (layerPosition.Regularity != AnyRegularity &&
				layerPosition.Regular != AnyRegular &&
				specialIndex != UseRegularIndex &&
				specialIndex != UseRegularAndPrefixIndex &&
				specialIndex != UsePrefixIndex)
				return layerPosition; // Unchanged.
			if (specialIndex == UseRegularIndex ||
				specialIndex == UseRegularAndPrefixIndex)
				index = outlineKind.Regular;
			if (specialIndex == UseRegularAndPrefixIndex ||
				specialIndex == UsePrefixIndex)
				name = outlineKind.Regularity.ToString() + name;
			// The location is always taken from the incoming id.
			return new NetworkFunctionId(name, newRegularity, newRegular, index, layerPosition.Location);
		}
	}

	/// <summary>
	/// Bank-to-screen function for one line. It relays input and prepare/display state through a
	/// Gui BankToScreen control, and with a KVM card it triggers Call To Screen when that control's
	/// LED turns on. It also colours its own button from the screen's follow-select-mode LED.
	/// </summary>
	public class ContextSettings : AssignerFunction
	{
		public ContextSettings(int line, DeviceServerLayout root)
			: base("ActualTileBankToScreen", AssignerRegularity.OutlineScope, line, 0, DisplayAs.Bank)
		{
			// kvmContext is created only when a KVM card is present, which is why
			// BankToScreenDisplayChanged checks it for null.
			if (Options.Options.HasKvmCard) {
				kvmContext = new AutoEventAssignerControl("MoveScreenToTileCtrl", AssignerRegularity.Wrap, 0, 0);

				Assigner.TheAssigner.AssignByName(
					kvmContext,
					"Call To Screen",
					AssignerRegularity.OutlineScope, line, 0, AssignerFunctionLocation.Outline);
			}

			bankToScreenContext = new AutoEventAssignerControl("BankToScreenctrl", AssignerRegularity.Wrap, 0, 0);
			bankToScreenContext.PrepareChanged += BankToScreenPrepareChanged;
			bankToScreenContext.DisplayChanged += BankToScreenDisplayChanged;
			Assigner.TheAssigner.AssignByName(
				bankToScreenContext,
				"BankToScreen",
				AssignerRegularity.OutlineScope, line, 0, AssignerFunctionLocation.Gui);

			// ScreenProgrammer/FollowSelectMode.
			NetworkFunctionId followSelectModeId = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.OutlineProperty, 0, 0, AssignerFunctionLocation.Outline);
			buttonLight = new AutoEventAssignerControl("ScreenButtonLightCtrl", AssignerRegularity.Wrap, 0, 0);
			buttonLight.DisplayChanged += new EventHandler<ValueEventArgs>(OnButtonLightDisplayChanged);
			Assigner.TheAssigner.AssignById(
				buttonLight,
				followSelectModeId,
				followSelectModeId.Location);

			carousel = root;
		}

		private readonly AutoEventAssignerControl kvmContext;
		private readonly AutoEventAssignerControl bankToScreenContext;
		private readonly DeviceServerLayout carousel;
		private readonly AutoEventAssignerControl buttonLight;

		/// <summary>
		/// Adopts the Gui control's prepare data as this function's own and prepares again with it.
		/// </summary>
		private void BankToScreenPrepareChanged(object sender, PrepareEventArgs earg)
		{
			PrepareData = earg;
			PrepareAgain();
		}

		/// <summary>
		/// Mirrors the Gui control's display on this function. With a KVM card, an LED reported On
		/// also sends a switch On to Call To Screen; other LED states send nothing.
		/// </summary>
		private void BankToScreenDisplayChanged(object sender, ValueEventArgs earg)
		{
			SendToDisplays(earg);
			if (kvmContext != null) {
				LedValueEventArgs ledValue = earg as LedValueEventArgs;
				if (ledValue != null && ledValue.LedStatus == LedStatus.On)
					kvmContext.Send(SwitchValueEventArgs.On);
			}
		}

		/// <summary>
		/// Every input is forwarded to the Gui control, and only a Pressed switch then also calls
		/// PrintDrive on the layout.
		/// </summary>
		protected override void Input(ValueEventArgs earg)
		{
			bankToScreenContext.Send(earg);
			SwitchValueEventArgs switchValue = earg as SwitchValueEventArgs;
			if (switchValue != null && switchValue.SwitchValue== SwitchEventType.Pressed)
				carousel.PrintDrive();
		}

		private void OnButtonLightDisplayChanged(object sender, ValueEventArgs earg)
		{
			// This is from the screen. Send to gui for our own button, needed for the button colour. Default does ScreenCompanion to Screen.
			LedValueEventArgs ledValue = earg as LedValueEventArgs;
			if (ledValue == null)
				return;
			// On gives green and any other status red; values that are not LED values are ignored.
			SetBaseColour(ledValue.LedStatus == LedStatus.On ? LedColourType.Green : LedColourType.Red, true);
		}
	}

	/// <summary>
	/// Re-sends layer-position input to its displays as a new LayerPositionValueEventArgs with the
	/// same name and index, and drops input of other types.
	/// </summary>
	public class PaneTree : AssignerFunction
	{
		public PaneTree(int line)
			: base("AssignBankToScreen", AssignerRegularity.OutlineProperty, 0, line, DisplayAs.Bank)
		{
		}

		protected override void Input(ValueEventArgs earg)
		{
			LayerPositionValueEventArgs typedValue = earg as LayerPositionValueEventArgs;
			if (typedValue != null)
				SendToDisplays(new LayerPositionValueEventArgs(typedValue.LayerName, typedValue.LayerIndex));
		}
	}

	/// <summary>
	/// Registered with InputValidity.Invalid, and its Input does nothing with any value.
	/// </summary>
	public class TeltanexEditor : AssignerFunction
	{
		public TeltanexEditor(int line)
			: base("AssignBankToTile", AssignerRegularity.OutlineScope, line, 0, DisplayAs.Bank, null, InputValidity.Invalid)
		{
		}

		protected override void Input(ValueEventArgs earg)
		{
		}
	}

	/// <summary>
	/// Forwards its input to an Outline AssignBankToScreen control, then calls UncheckDirectory(-1)
	/// on the layout.
	/// </summary>
	public class SelectionQueue : AssignerFunction
	{
		public SelectionQueue(int line, DeviceServerLayout root)
			: base("AssignGuiBankToScreen", AssignerRegularity.OutlineProperty, 0, line, DisplayAs.Bank)
		{
			owner = root;
			triggers = new AutoEventAssignerControl("AssignGuiBankToScreenControl", AssignerRegularity.Wrap, 0, 0);
			Assigner.TheAssigner.AssignByName(triggers, "AssignBankToScreen", AssignerRegularity.OutlineProperty, 0, 1, AssignerFunctionLocation.Outline);
		}

		/// <summary>
		/// Static, so each new SelectionQueue replaces the control shared by all instances, and
		/// every instance sends through the most recently created one.
		/// </summary>
		private static AutoEventAssignerControl triggers;
		private readonly DeviceServerLayout owner;

		protected override void Input(ValueEventArgs earg)
		{
			triggers.Send(earg);
			// NOTE: Do this AFTER the above so this function is sent before the Gui function, to Composer.
			owner.UncheckDirectory(-1);
		}
	}

	/// <summary>
	/// Drives the functions of one bank slot numbered propertyWords: a colour LED, the name text, a
	/// Call button and a swap button. Their actions go back to the owning ConnectionEditor with
	/// that number. It starts in the cleared state set by ExitActivator.
	/// </summary>
	class AssemblyInfo
	{
		public AssemblyInfo(ConnectionEditor addin, int context, int propertyWords)
		{
			owner = addin;
			operand = propertyWords;

			bankColor = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.OutlineScope, context, propertyWords, LedStatus.Off);
			bankName = new StringDisplayAssignerFunction("BankName", AssignerRegularity.OutlineScope, context, propertyWords);

			attribute = new DockingPaneScope("BankCall", context, AssignerRegularity.OutlineScope, propertyWords, false, false, LedColourType.Off);
			attribute.AddLegend("Call");
			attribute.rootVersion += new DirectoryInvokerServerLayout(AttachNode);

			swapInstance = new Vector("AssignSwapBank", AssignerRegularity.OutlineScope, context, propertyWords);
			swapInstance.BatchBuildNetwork = new Action(InsertSymbol);
			swapInstance.JoinAspect = new Action(CheckMenuItem);

			ExitActivator(false);
		}

		private static readonly InverseTileBitmapDisplayValueEventArgs inverseEnabled = new InverseTileBitmapDisplayValueEventArgs(true);
		private static readonly InverseTileBitmapDisplayValueEventArgs inverseDisabled = new InverseTileBitmapDisplayValueEventArgs(false);
		private static readonly LedValueEventArgs ledFlashingNormal = new LedValueEventArgs(LedStatus.Flashing, LedColourType.Yellow, LedColourType.Off);
		private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;
		/// <summary>
		/// Last inversion sent, so DisableWindow sends only on a change; it starts false, so a
		/// first call with false sends nothing.
		/// </summary>
		private bool inverted;
		private readonly ReadonlyLedAssignerFunction bankColor;
		private readonly StringDisplayAssignerFunction bankName;
		private readonly DockingPaneScope attribute;
		private readonly Vector swapInstance;
		private readonly ConnectionEditor owner;
		private readonly int operand;

		internal void DisableWindow(bool inverted)
		{
			if (this.inverted != inverted) {
				this.inverted = inverted;
				bankName.SendToDisplays(this.inverted ? inverseEnabled : inverseDisabled);
			}
		}

		/// <summary>
		/// Shows the slot as empty: LED off and invalid, Call invalid for input and output, an
		/// empty name and swap invalid.
		/// </summary>
		public void ExitActivator(bool endpoint)
		{
			bankColor.SetOutputValidity(OutputValidity.Invalid);
			bankColor.SendToDisplays(ledOff);
			attribute.SetOutputValidity(OutputValidity.Invalid);
			attribute.SetInputValidity(InputValidity.Invalid);
			bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
			swapInstance.SetValidity(false);
		}

		/// <summary>
		/// Shows a bank: the LED lit in the given colour, Call valid, the name text, and swap valid
		/// only when letter is false.
		/// </summary>
		public void SortReference(LedColourType color, string bankName, bool letter)
		{
			bankColor.SetOutputValidity(OutputValidity.Valid);
			bankColor.SendToDisplays(new LedValueEventArgs(LedStatus.On, color));
			attribute.SetOutputValidity(OutputValidity.Valid);
			attribute.SetInputValidity(InputValidity.Valid);
			this.bankName.SendToDisplays(new TextValueEventArgs(bankName));
			swapInstance.SetValidity(!letter);
		}

		public void CleanAddin(bool crossover)
		{
			// The settings of this can be changed at ban change, in which case the bank change event needs to be discarded.
			attribute.AddDevice = crossover;
		}

		/// <summary>
		/// Call handler: asks the owner to close the window for this slot and always reports true.
		/// </summary>
		private bool AttachNode(DockingPaneScope distance, bool rightAlign)
		{
			owner.CloseWindow(operand);
			return true;
		}

		/// <summary>
		/// Swap batch action: if ProcessTextFile accepts this slot the owner's DisposeWindow runs,
		/// otherwise DeployAspect is called for it. Either way the swap button then flashes yellow.
		/// </summary>
		private void InsertSymbol()
		{
			if (owner.ProcessTextFile(operand))
				owner.DisposeWindow();
			else
				owner.DeployAspect(operand);
			swapInstance.SendToDisplays(ledFlashingNormal);
		}

		/// <summary>
		/// Swap join action, forwarded to the owner's RemoveResource without the slot number.
		/// </summary>
		private void CheckMenuItem()
		{
			owner.RemoveResource();
		}
	}
}
