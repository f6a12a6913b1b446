/*
 * Defines parameter functions for dynamic EQ and dynamics blocks. Each knob, switch or enum
 * function sets a default value and range in its base constructor, then connects an assigner, a
 * storage object and a grouping object through SetFunctions. It forwards changes from its
 * UpdateHardware override to a shared ConfigCollection or AssistantStream. Several per-band
 * functions keep their fourth constructor argument minus one as the index for those calls.
 * BookmarkService holds a type's names, engine EQ type and maximum Q, and supplies the toolbar
 * switch legends and the display-only PackageInvoker. ViewType and NetworkTree allocate and free
 * processors from two separate dynamics pools.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioEngineLib;
	using static PRIRORA.AudioEngineLib.DynamicEqProcess;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	/// <summary>Dynamic EQ Q function (continuous knob)</summary>
	internal class ViewList : RealGenericFunction
	{
		/// <summary>
		/// Lower bound of the Q range given to the base constructor; ViewLine also reuses it as the
		/// fixed lower end of the grouped range.
		/// </summary>
		public const double messageAvailable = 0.4;
		/// <summary>
		/// Upper bound of the Q range given to the base constructor.
		/// </summary>
		public const double cancelMap = 10.4;
		/// <summary>
		/// Index handed to EditImage, stored as activeKeywords minus one, so an argument of 1
		/// becomes 0.
		/// </summary>
		private readonly int parentOptions;
		private readonly ConfigCollection syncObjectSet;

		/// <summary>
		/// The base gets activeNames as the default value, the range messageAvailable to cancelMap,
		/// two NaN arguments and false. Storage is an offset snapshot tied to the collection's
		/// AutoSection, and grouping is offset-relative, so grouped moves shift values rather than
		/// copy them.
		/// </summary>
		public ViewList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, double activeNames, ConfigCollection colorEnabled) : base(new RealValueEventArgs(activeNames), messageAvailable, cancelMap, double.NaN, double.NaN, false)
		{
			this.syncObjectSet = colorEnabled;
			this.parentOptions = activeKeywords - 1;
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, PRIRORA.DisplayUtils.StandardLegends.EQQLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this, colorEnabled.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#region Public Methods

		/// <summary>
		/// Sets the grouped range from the fixed 0.4 lower bound up to nameToken, with null for the
		/// remaining two arguments; for example ViewLine(5.0) gives 0.4 to 5.0.
		/// </summary>
		public void ViewLine(double nameToken)
		{
			SetGroupedMinMax(messageAvailable, nameToken, null, null);
		}

		#endregion

		#region Protected Methods

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Only the stored index is passed, not the current value.
			syncObjectSet.EditImage(this.parentOptions);
		}

		#endregion
	}

	/// <summary>Dynamic EQ Ratio function (continuous knob)</summary>
	internal class ComponentScope : RealGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Default ratio of 1.0, shared by every instance because it is static.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1.0);

		#endregion

		#region Fields

		/// <summary>port index</summary>
		private readonly int parentOptions;

		/// <summary>DynamicEqProcessor interface.</summary>
		private readonly ConfigCollection syncObjectSet;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Range is 1 to 1E+12 on a logarithmic knob shown as a ratio; the fifth base argument is
		/// 30 here, where the Q knob passes NaN.
		/// </summary>
		public ComponentScope(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ConfigCollection activeNames) : base(windowCount, 1.0, 1E+12, double.NaN, 30, false)
		{
			this.syncObjectSet = activeNames;
			this.parentOptions = activeKeywords - 1;
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsRatio, PRIRORA.DisplayUtils.StandardLegends.DynRatioLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Notifies the collection with the stored index; the value itself is not passed.
			syncObjectSet.CopyReference(this.parentOptions);
		}

		#endregion
	}

	/// <summary>The Dynamics Process enable (switch soft key) function</summary>
	internal class ActivityTree : IntercancellingBoolGenericFunction
	{
		#region Fields

		/// <summary>
		/// Collection that receives the band number when this switch turns on.
		/// </summary>
		private readonly ConfigCollection syncObjectSet;

		/// <summary>
		/// Band number as given to the constructor, kept without the minus-one adjustment the knobs
		/// apply.
		/// </summary>
		private readonly int keywordsCollection;

		#endregion

		#region Constructors and Destructors

		public ActivityTree(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BoolValueEventArgs activeNames, int colorEnabled, ConfigCollection reasonInstance, IntercancelSet keywords) : base(keywords, activeNames)
		{
			// Band 0 gets the legends "Pre" and "Pre-EQ"; any other band n gets "Bn" and "Band n",
			// so 3 gives "B3" and "Band 3".
			string[] toolbarOptions = colorEnabled == 0 ? new[] { "Pre", "Pre-EQ" } : new[] { "B" + colorEnabled.ToString(), "Band " + colorEnabled };
			// NoGenericStorage means this switch's state is not written to snapshots, unlike the
			// other switches here.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, toolbarOptions, this), new NoGenericStorage(this), new LinkToMasterSlaveGenericGrouping(this));
			this.keywordsCollection = colorEnabled;
			this.syncObjectSet = reasonInstance;
		}

		#endregion

		#region Methods

		/// <summary>Update Hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Only an on value reaches the collection; turning the switch off makes no call.
			if (this.CurrentBoolValue.BoolValue)
			{
				this.syncObjectSet.QuoteAssistant(keywordsCollection);
			}
		}

		#endregion
	}

	/// <summary>Dynamic EQ Threshold function (continuous knob)</summary>
	internal class AspectDesigner : RealGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Default threshold of 0, the top of the -48 to 0 range.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);

		#endregion

		#region Fields

		private readonly int parentOptions;

		private readonly ConfigCollection syncObjectSet;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Linear knob shown as gain, with offset snapshot storage and offset-relative grouping
		/// like the Q knob.
		/// </summary>
		public AspectDesigner(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ConfigCollection activeNames) : base(windowCount, -48, 0, double.NaN, double.NaN, false)
		{
			this.syncObjectSet = activeNames;
			this.parentOptions = activeKeywords - 1;
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, PRIRORA.DisplayUtils.StandardLegends.DynThresholdLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			this.syncObjectSet.ViewAssistant(this.parentOptions);
		}

		#endregion
	}

	/// <summary>Dynamic EQ trigger mode function.</summary>
	internal class ActivatorTable : EnumGenericFunction<DynamicEqTriggerMode>
	{
		#region Static Fields

		/// <summary>
		/// Public, shared default trigger mode of Above, used as the base's initial value.
		/// </summary>
		public static readonly EnumValueEventArgs<DynamicEqTriggerMode> optionsToken = EnumValueEventArgs<DynamicEqTriggerMode>.GetEnumValueEventArgs(DynamicEqTriggerMode.Above);

		/// <summary>
		/// Legends offered to the assigner in the order given.
		/// </summary>
		private static readonly string[] nextUri = { "Trig", "Trigger", "Trigger Mode" };

		#endregion

		#region Fields

		private readonly int parentOptions;

		private readonly ConfigCollection currentPath;

		#endregion

		#region Constructors and Destructors

		public ActivatorTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ConfigCollection activeNames) : base(optionsToken)
		{
			this.currentPath = activeNames;
			this.parentOptions = activeKeywords - 1;
			// Uses plain snapshot storage and link grouping rather than the offset variants, since
			// an enum value cannot be offset.
			SetFunctions(new EnumGenericAssignerFunction<DynamicEqTriggerMode>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		/// <summary>Update hardware with new value.</summary>
		protected override void UpdateHardware()
		{
			// Passes the stored index to the collection on every change of trigger mode.
			this.currentPath.IncreaseSymbol(this.parentOptions);
		}

		#endregion
	}

	/// <summary>The Dynamics Process enable (toolbar) function</summary>
	internal class ToolbarProvider : IntercancellingBoolGenericFunction
	{
		#region Fields

		private readonly ConfigCollection syncObjectSet;

		/// <summary>
		/// Type service whose legends label this switch and which is passed to the collection when
		/// the switch turns on.
		/// </summary>
		private readonly BookmarkService syncObjectList;

		private readonly int parentOptions;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// activeNames is both the initial on/off value and the flag that makes this function the
		/// set's default.
		/// </summary>
		public ToolbarProvider(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, bool activeNames, BookmarkService colorEnabled, ConfigCollection reasonInstance, IntercancelSet keywords) : base(keywords, BoolValueEventArgs.GetBoolValueEventArgs(activeNames))
		{
			// Legends come from DisposeGroup, which lists the short name before the long name.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, colorEnabled.DisposeGroup, this), new SnapshotStorageGenericStorage(this, reasonInstance.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
			if (activeNames)
			{
				// Registered as default only when it starts on, so at most the functions
				// constructed as on claim that role.
				keywords.SetDefaultFunction(this);
			}

			this.syncObjectSet = reasonInstance;
			this.syncObjectList = colorEnabled;
			this.parentOptions = activeKeywords - 1;
		}

		#endregion

		#region Methods

		/// <summary>Update Hardware with new value</summary>
		protected override void UpdateHardware()
		{
			if (this.CurrentBoolValue.BoolValue)
			{
				// Sends the index and the type service together, so the collection receives which
				// type was chosen for which slot.
				this.syncObjectSet.DeleteQueue(this.parentOptions, this.syncObjectList);
			}
		}

		#endregion
	}

	/// <summary>Dynamic EQ Type Service</summary>
	internal class BookmarkService
	{
		#region Fields

		/// <summary>Q control of Dynamic EQ preset.</summary>
		private readonly double activeNames;

		/// <summary>EQ type for the engine</summary>
		private readonly EqType activeKeywords;

		/// <summary>Short dynamic EQ type name for display in preset window</summary>
		private readonly string syncObjectLength;

			/// <summary>Long dynamic EQ type name for display in preset window</summary>
		private readonly string reasonCount;

			/// <summary>Status Legend Name</summary>
		private string[] nameToken;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Arguments map by position to long name, short name, engine EQ type and maximum Q; the
		/// parameter names do not match the fields they fill.
		/// </summary>
		public BookmarkService(string nameToken, string reasonCount, EqType syncObjectLength, double activeKeywords)
		{
			this.reasonCount = nameToken;
			this.syncObjectLength = reasonCount;
			this.activeKeywords = syncObjectLength;
			this.activeNames = activeKeywords;
		}

		#endregion

		#region Properties

		public string TypeName => this.reasonCount;

		public string ShortTypeName => this.syncObjectLength;

		public EqType DspEqType => this.activeKeywords;

		public double MaxQ => this.activeNames;

		public string[] DisposeGroup
		{
			get
			{
				// Built on first access and cached, so every caller receives the same array
				// instance afterwards.
				if (this.nameToken == null)
				{
					// Short name first, then long name, for example a short "Bell" and long "Bell
					// Filter" give {"Bell", "Bell Filter"}.
					this.nameToken = new[] { this.ShortTypeName, this.TypeName };
				}

				return this.nameToken;
			}
		}

		#endregion
	}

	/// <summary>The Dynamic EQ Type function. Just a display interface of the DynamicEQ type.</summary>
	internal class PackageInvoker : DisableableAssignerFunction
	{
		#region Static Fields

		private static readonly string[] nextUri = { "Type" };

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Starts with unknown input validity and no legend set; the constructor then marks input
		/// valid, adds the "Type" legend and shows the current type.
		/// </summary>
		public PackageInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BookmarkService activeNames) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsStringList, null, InputValidity.InputValidUnknown, OutputValidity.OutputValid)
		{
			this.SetInputValidity(InputValidity.InputValid, true);
			this.AddLegends(nextUri);
			this.ConnectComponent(activeNames);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Incoming values are ignored; this function only displays the type.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sends the long name followed by the short name, the reverse of the order DisposeGroup
		/// uses; it can be called again to show a different type.
		/// </summary>
		public void ConnectComponent(BookmarkService nameToken)
		{
			List<string> valueList = new List<string>();
			valueList.Add(nameToken.TypeName);
			valueList.Add(nameToken.ShortTypeName);
			this.SendToDisplays(new StringListValueEventArgs(valueList));
		}

		#endregion
	}

	/// <summary>Use External Key as Detector function.</summary>
	internal class DiskDictionary : BoolGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Default is off, shared by every instance.
		/// </summary>
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		#endregion

		#region Fields

		private readonly ConfigCollection valuesToken;

		#endregion

		#region Constructors and Destructors

		public DiskDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ConfigCollection activeNames) : base(windowCount)
		{
			// Snapshot storage and link grouping, with the external-sidechain legends.
			base.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, PRIRORA.DisplayUtils.StandardLegends.ExtSidechainLegends, this), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
			this.valuesToken = activeNames;
		}

		#endregion

		#region Methods

		private void DeployAssistant()
		{
		}

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Logs each hardware update at Verbose level through the collection's static trace
			// source.
			ConfigCollection.Trace.TraceEvent(TraceEventType.Verbose, 0, "DynamicEQUseExternalKeyFunction: Update Hardware called with value {0}", this.CurrentBoolValue);
			// No index or value is passed; the collection is only notified that the setting
			// changed.
			this.valuesToken.IncreasePartition();
		}

		#endregion
	}

	/// <summary>First dynamics processing block.</summary>
	internal class ViewType : AssistantStream
	{
		#region Static Fields

		/// <summary>
		/// One trace source per block class, returned by ViewAction so base-class logging carries
		/// this block's name.
		/// </summary>
		private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("Dynamics1");

		/// <summary>
		/// Static, so every first-block instance hands the same DirectoryScope to the base.
		/// </summary>
		private static readonly DirectoryScope logID = new DirectoryScope();

		private static readonly DirectoryScope nextFilter = new DirectoryScope();

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The base receives the block name, both shared scopes and a final 0, where the second
		/// block passes 32.
		/// </summary>
		public ViewType(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, bool activeKeywords) : base("Dynamics1", nameToken, reasonCount, syncObjectLength, activeKeywords, logID, nextFilter, 0)
		{
		}

		#endregion

		#region Methods

		/// <summary>Get the pre-defined trace source for this class.</summary>
		/// <returns>The dynamics trace source.</returns>
		protected override SeverityTraceSource ViewAction()
		{
			return sessionPosition;
		}

		/// <summary>Creates a new dynamics processor.</summary>
		/// <returns>A new dynamics processor.</returns>
		protected override DynamicsProcess ListWindow()
		{
			// Takes a processor from the Dynamics1 pool of the DSP engine.
			return PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Dynamics1.Allocate();
		}

		/// <summary>Removes a dynamics processor.</summary>
		/// <param name="nameToken">The dynamics processor to remove.</param>
		protected override void RemovePlugin(DynamicsProcess nameToken)
		{
			// Only a Dynamics1Process is returned to its pool; any other type is logged as an
			// error and not freed.
			if (nameToken is Dynamics1Process)
			{
				PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Dynamics1.Free(nameToken as Dynamics1Process);
			}
			else
			{
				sessionPosition.TraceEvent(TraceEventType.Error, 0, "Unexpected DynamicsProcess type");
			}
		}

		#endregion
	}

	/// <summary>Second dynamics processing block.</summary>
	internal class NetworkTree : AssistantStream
	{
		#region Static Fields

		/// <summary>
		/// Trace source returned by ViewAction for the second block.
		/// </summary>
		private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("Dynamics2");

		/// <summary>
		/// Static, so all second-block instances share this scope, separate from the first block's.
		/// </summary>
		private static readonly DirectoryScope logID = new DirectoryScope();

		private static readonly DirectoryScope nextFilter = new DirectoryScope();

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Same setup as the first block except for the name and the final argument of 32.
		/// </summary>
		public NetworkTree(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, bool activeKeywords) : base("Dynamics2", nameToken, reasonCount, syncObjectLength, activeKeywords, logID, nextFilter, 32)
		{
		}

		#endregion

		#region Methods

		/// <summary>Get the pre-defined trace source for this class.</summary>
		/// <returns>The dynamics trace source.</returns>
		protected override SeverityTraceSource ViewAction()
		{
			return sessionPosition;
		}

		/// <summary>Creates a new dynamics processor.</summary>
		/// <returns>A new dynamics processor.</returns>
		protected override DynamicsProcess ListWindow()
		{
			// Takes a processor from the Dynamics2 pool, separate from the Dynamics1 pool.
			return PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Dynamics2.Allocate();
		}

		/// <summary>Removes a dynamics processor.</summary>
		/// <param name="nameToken">The dynamics processor to remove.</param>
		protected override void RemovePlugin(DynamicsProcess nameToken)
		{
			// Only a Dynamics2Process is freed to the Dynamics2 pool; other types produce an error
			// trace.
			if (nameToken is Dynamics2Process)
			{
				PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Dynamics2.Free(nameToken as Dynamics2Process);
			}
			else
			{
				sessionPosition.TraceEvent(TraceEventType.Error, 0, "Unexpected DynamicsProcess type");
			}
		}

		#endregion
	}

	/// <summary>Dynamic Range Control Attack function (continuous knob).</summary>
	internal class DiskEditor : RealGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Lower bound of the attack range passed to the base.
		/// </summary>
		public const double childContainer = .3;

		/// <summary>
		/// Upper bound of the attack range.
		/// </summary>
		public const double filterHandle = 100;

		/// <summary>
		/// Default attack of 5, inside the 0.3 to 100 range, shared by every instance.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(5);

		#endregion

		#region Fields

		private readonly AssistantStream rootUserData;

		#endregion

		#region Constructors and Destructors

		public DiskEditor(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames) : base(windowCount, childContainer, filterHandle, double.NaN, double.NaN, false)
		{
			this.rootUserData = activeNames;
			// Logarithmic knob shown as time; storage uses the block's AutoSection rather than a
			// ConfigCollection's.
			this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsTime, PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this, this.rootUserData.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		private void DeployAssistant()
		{
		}

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// The block is only notified; the value is not passed.
			rootUserData.UnregisterTeltanex();
		}

		#endregion
	}

	/// <summary>Dynamic Range Control Type function.</summary>
	internal class ServerScope : ToolboxContext
	{
		#region Constructors and Destructors

		/// <summary>
		/// All arguments are forwarded to the base unchanged.
		/// </summary>
		public ServerScope(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames)
		{
		}

		#endregion

		#region Methods

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Notifies the owning block through the inherited ParentBlock rather than a stored
			// field.
			ParentBlock.PublishPackage();
		}

		#endregion
	}

	/// <summary>Frequency parameter function.</summary>
	internal class GroupLoader : RealGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Default frequency of 1000, inside the 20 to 20000 range set in the constructor.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1000);

		#endregion

		#region Fields

		/// <summary>Interface for the dynamics parameters.</summary>
		private readonly AssistantStream rootUserData;

		#endregion

		#region Constructors and Destructors

		public GroupLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames) : base(windowCount, 20, 20000, double.NaN, double.NaN, false)
		{
			this.rootUserData = activeNames;
			// Logarithmic frequency knob with factor-based storage and grouping, unlike the
			// offset-based ones in the other knobs.
			this.SetFunctions(
				new KnobGenericAssignerFunction(
					nameToken,
					reasonCount,
					syncObjectLength,
					activeKeywords,
					DisplayAs.DisplayAsFreq,
					PRIRORA.DisplayUtils.StandardLegends.FreqLegends,
					this,
					false,
					ScaleType.Logarithmic,
					double.NaN,
					double.NaN),
				new FactorRealSnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
				new FactorRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		private void DeployAssistant()
		{
		}

		/// <summary>Update hardware with new value.</summary>
		protected override void UpdateHardware()
		{
			// Notifies the block without passing the value.
			rootUserData.AttachDeployment();
		}

		#endregion
	}

	/// <summary>Dynamic Range Control Side Chain EQ On/Off function</summary>
	internal class DirectoryResolver : BoolGenericFunction
	{
		#region Static Fields

		/// <summary>
		/// Default is off, shared by every instance.
		/// </summary>
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		#endregion

		#region Fields

		private readonly AssistantStream rootUserData;

		#endregion

		#region Constructors and Destructors

		public DirectoryResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames) : base(windowCount)
		{
			this.rootUserData = activeNames;
			// Uses bool-relative grouping where the other switches use link grouping.
			this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, PRIRORA.DisplayUtils.StandardLegends.DynFiltersInLegends, this), new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection), new BoolRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Methods

		private void DeployAssistant()
		{
		}

		/// <summary>Update hardware with new value</summary>
		protected override void UpdateHardware()
		{
			// Notifies the block of each change without passing the value.
			rootUserData.CloseTreeNode();
		}

		#endregion
	}
}
