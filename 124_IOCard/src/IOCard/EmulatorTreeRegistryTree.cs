/*
 * Exposes each channel of a device as a tree of parameters and turns their values into AdcSettings
 * packets in both directions. JoinServerAndTestStream builds one EmulatorTreeRegistryTree per
 * context; each holds a dictionary of parameters keyed by ActivatorQueueRegistryTree and looks
 * them up through typed properties. Incoming settings go through PublishResource, which forwards
 * only the fields that are set. Parameter change events build partial AdcSettings and pass them to
 * AddTreeNodeAndTestStream. DeploymentLayoutRegistryTree converts gain between decibels and a
 * native ushort scale, relative to an operating level.
 */
namespace PRIRORA.IOCard
{
	using PRIRORA.IODevice;
	using PRIRORA.IODevice.Memory;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.Severity;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using Utils;
	using AdcSettings = PRIRORA.NetworkTypes.IODevice.AdcSettings;

	public sealed class EmulatorTreeRegistryTree : ServerServiceRegistryTree<AdcSettings>
	{
		/// <summary>
		/// The channel's parameters by key; the typed properties below index into it, so a missing
		/// key throws KeyNotFoundException and an entry of another type yields null.
		/// </summary>
		private readonly Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree> parameters;
		private DeviceListRegistryTree nameParameter;

		/// <summary>
		/// The base class gets a snapshot array of the dictionary's values. Event subscriptions are
		/// made here, so the dictionary must already hold every key that SubscribeToParameters and
		/// SetUpGainOffsets read.
		/// </summary>
		private EmulatorTreeRegistryTree(int index, PaneContextRegistryTree context, DeviceListRegistryTree name, Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree> channelParameters)
			: base(index, context, channelParameters.Values.ToArray())
		{
			NameInMemory = name;
			parameters = channelParameters;
			SubscribeToParameters();
		}

		public override AdcSettings FindPackage
		{
			// Builds a full snapshot of every value, unlike the event handlers, which send only
			// the fields that changed. After disposal it returns null instead.
			get {
				if (Disposed) {
					return null;
				}

				AdcSettings settings = new AdcSettings();

				settings.Name = NameInMemory.RebuildDomain;

				settings.PhantomPower = QuoteComponentAndTestStream.FormattedValue;
				settings.Attention = CloneEditorAndTestStream.FormattedValue;
				settings.Pad = ConnectSolutionAndTestStream.FormattedValue;
				// The Filter field is backed by the parameter stored under the HpfIn key.
				settings.Filter = DeployConditionAndTestStream.FormattedValue;
				settings.Limiter = DisposeCommandAndTestStream.FormattedValue;
				settings.HighSensitivity = ExitServerAndTestStream.FormattedValue;
				settings.Gain = RegisterDiskAndTestStream.FormattedValue;

				return settings;
			}
		}

		public DeviceListRegistryTree NameInMemory {
			get {
				return nameParameter;
			}
			private set {
				nameParameter = value;
			}
		}

		public DeploymentLayoutRegistryTree RegisterDiskAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.Gain] as DeploymentLayoutRegistryTree;
			}
		}

		public DeviceQueueRegistryTree AllocateConfig {
			get {
				return parameters[ActivatorQueueRegistryTree.AchievedGain] as DeviceQueueRegistryTree;
			}
		}

		public FunctionTokenRegistryTree RegisterStreamAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.GainOffset] as FunctionTokenRegistryTree;
			}
		}

		public FunctionTokenRegistryTree ReduceViewAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.AchievedGainOffset] as SymbolStackRegistryTree;
			}
		}

		public DomainDesignerRegistryTree<bool> ExitServerAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.HighSensitivity] as DomainDesignerRegistryTree<bool>;
			}
		}

		public DomainDesignerRegistryTree<bool> QuoteComponentAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.PhantomPower] as DomainDesignerRegistryTree<bool>;
			}
		}

		public DomainDesignerRegistryTree<bool> CloneEditorAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.Attention] as DomainDesignerRegistryTree<bool>;
			}
		}

		public DomainDesignerRegistryTree<bool> ConnectSolutionAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.Pad] as DomainDesignerRegistryTree<bool>;
			}
		}

		public DomainDesignerRegistryTree<bool> DeployConditionAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.HpfIn] as DomainDesignerRegistryTree<bool>;
			}
		}

		public DomainDesignerRegistryTree<bool> DisposeCommandAndTestStream {
			get {
				return parameters[ActivatorQueueRegistryTree.Limiter] as DomainDesignerRegistryTree<bool>;
			}
		}

		internal static EmulatorTreeRegistryTree[] JoinServerAndTestStream(AddinLoaderRegistryTree loader, PaneContextRegistryTree[] contexts, DeviceListRegistryTree[] names)
		{
			// One options object per context; the ushort cast of each index is what links it to a
			// channel.
			SymbolOptionsRegistryTree[] symbolOptions = contexts
			.Select((context, index) => new SymbolOptionsRegistryTree(loader, (ushort) index))
			.ToArray();

			var sharedParameters = XmlFileEditorRegistryTree.NavigateSolution(loader);

			// Both the per-channel options and the shared parameters go to the loader as a single
			// combined sequence before any channel is created.
			loader.EnableToolbarAndTestStream(Utils.FileTypeStubLoader.ConnectWindow<DialogManagerRegistryTree>(new IEnumerable<DialogManagerRegistryTree>[] { symbolOptions, sharedParameters.Values }));

			// One layout is shared by the offset parameters of every channel.
			var layout = new SymbolLayoutRegistryTree(loader, Families.Unassigned);

			Func<int, Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree>> createParameters = CreateParameters;

			// names must have at least as many entries as contexts, or names[index] throws.
			// CreateParameters runs inside ToArray, after all its captured locals are assigned.
			return contexts
			.Select((context, index) => new EmulatorTreeRegistryTree(index, context, names[index], createParameters(index)))
			.ToArray();

			// Merges three sources into one dictionary: shared parameters for this channel, the
			// channel's own options, and two offset parameters. Dictionary.Add throws on a
			// duplicate key, so the sources must not share keys.
			Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree> CreateParameters(int channel)
			{
				var channelParameters = ActivityInvokerRegistryTree.ConnectWindow<ActivatorQueueRegistryTree>(sharedParameters, channel);

				foreach (KeyValuePair<ActivatorQueueRegistryTree, LineSiteRegistryTree> entry in symbolOptions[channel].EnableEditorAndTestStream)
				{
					channelParameters.Add(entry.Key, entry.Value);
				}

				channelParameters.Add(ActivatorQueueRegistryTree.GainOffset, new FileConverterRegistryTree(layout));
				channelParameters.Add(ActivatorQueueRegistryTree.AchievedGainOffset, new SymbolStackRegistryTree(layout));
				return channelParameters;
			}
		}

		/// <summary>
		/// Returns false only when disposed or given null. Otherwise it returns true whether or not
		/// each RequestSet succeeds, and fields that are not set leave their parameters untouched.
		/// </summary>
		public override bool PublishResource(AdcSettings settings)
		{
			if (Disposed) {
				return false;
			}

			if (settings == null) {
				return false;
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Name)) {
				NameInMemory.UnregisterStreamAndTestStream(settings.Name);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.PhantomPower)) {
				QuoteComponentAndTestStream.RequestSet(settings.PhantomPower);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Attention)) {
				CloneEditorAndTestStream.RequestSet(settings.Attention);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Pad)) {
				ConnectSolutionAndTestStream.RequestSet(settings.Pad);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Filter)) {
				DeployConditionAndTestStream.RequestSet(settings.Filter);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Limiter)) {
				DisposeCommandAndTestStream.RequestSet(settings.Limiter);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.Gain)) {
				RegisterDiskAndTestStream.RequestSet(settings.Gain);
			}

			if (settings.FieldIsSet(AdcSettings.Fields.HighSensitivity)) {
				ExitServerAndTestStream.RequestSet(settings.HighSensitivity);
			}

			return true;
		}

		/// <summary>
		/// The finally block makes sure base.Dispose runs even if disposing the name or the
		/// parameters throws. NameInMemory is cleared so that a second call skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					var name = NameInMemory;

					if (name != null) {
						name.Dispose();
						NameInMemory = null;
					}

					Utils.TextFileTokenStubLoader.ConnectWindow(parameters.Values);
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		private void SubscribeToParameters()
		{
			NameInMemory.nodeDisposedAndcancelInitialized += OnNameUpdated;

			RegisterDiskAndTestStream.ValueUpdated += OnGainUpdated;
			ExitServerAndTestStream.ValueUpdated += OnHighSensitivityUpdated;

			QuoteComponentAndTestStream.ValueUpdated += OnPhantomPowerUpdated;
			// Attention gets the WriteOnly propagation policy before its handler is attached.
			CloneEditorAndTestStream.PropagationPolicy = PropagationPolicy.WriteOnly;
			CloneEditorAndTestStream.ValueUpdated += OnAttentionUpdated;

			ConnectSolutionAndTestStream.ValueUpdated += OnPadUpdated;
			DeployConditionAndTestStream.ValueUpdated += OnFilterUpdated;
			DisposeCommandAndTestStream.ValueUpdated += OnLimiterUpdated;
			// Runs last, because it needs the high sensitivity and pad parameters looked up above.
			SetUpGainOffsets();
		}

		private void SetUpGainOffsets()
		{
			// Pairs each switch with the offset value that goes with it. The same dictionary
			// instance goes to both offset parameters.
			var offsets = new Dictionary<DomainDesignerRegistryTree<bool>, double>
			{
				{ExitServerAndTestStream, -15.1},
				{ConnectSolutionAndTestStream, -20}
			};

			RegisterStreamAndTestStream.SplitMenuAndTestStream(offsets);

			ReduceViewAndTestStream.SplitMenuAndTestStream(offsets);

			// Connects the AchievedGain parameter to the achieved offset parameter after that
			// parameter has its offsets.
			AllocateConfig.RebuildStoreAndTestStream(ReduceViewAndTestStream);
		}

		/// <summary>
		/// Gain, high sensitivity and pad are always sent together. A change to any of them goes
		/// out with the other two, since the pad and high sensitivity switches feed the gain
		/// offsets.
		/// </summary>
		private void PublishGainSettings()
		{
			AdcSettings settings = new AdcSettings();
			settings.Gain = RegisterDiskAndTestStream.FormattedValue;
			settings.HighSensitivity = ExitServerAndTestStream.FormattedValue;
			settings.Pad = ConnectSolutionAndTestStream.FormattedValue;
			AddTreeNodeAndTestStream(settings);
		}

		/// <summary>
		/// Like the other single-field handlers, it sends a packet with only the changed field set.
		/// </summary>
		private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
		{
			AdcSettings settings = new AdcSettings();
			settings.Name = e.Value;
			AddTreeNodeAndTestStream(settings);
		}

		private void OnGainUpdated(object sender, ParameterValueEventArgs<double> e)
		{
			PublishGainSettings();
		}

		private void OnHighSensitivityUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			PublishGainSettings();
		}

		private void OnPhantomPowerUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			AdcSettings settings = new AdcSettings();
			settings.PhantomPower = e.Value;
			AddTreeNodeAndTestStream(settings);
		}

		private void OnAttentionUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			AdcSettings settings = new AdcSettings();
			settings.Attention = e.Value;
			AddTreeNodeAndTestStream(settings);
		}

		private void OnPadUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			PublishGainSettings();
		}

		private void OnFilterUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			AdcSettings settings = new AdcSettings();
			settings.Filter = e.Value;
			AddTreeNodeAndTestStream(settings);
		}

		private void OnLimiterUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			AdcSettings settings = new AdcSettings();
			settings.Limiter = e.Value;
			AddTreeNodeAndTestStream(settings);
		}
	}

	/// <summary>
	/// An offset parameter whose Name is the GainOffset key. Each switch passed to ReducePackage
	/// becomes an event source, and ShowAction reports that switch's current boolean value.
	/// </summary>
	internal sealed class FileConverterRegistryTree : FunctionTokenRegistryTree
	{
		public FileConverterRegistryTree(DialogTokenRegistryTree layout)
			: base(layout)
		{
		}

		public override string Name {
			get {
				return ActivatorQueueRegistryTree.GainOffset.ToString();
			}
		}

		protected override void ReducePackage(DomainDesignerRegistryTree<bool> source)
		{
			source.ValueUpdated += OnSourceUpdated;
		}

		protected override bool ShowAction(DomainDesignerRegistryTree<bool> source)
		{
			return source.FormattedValue;
		}

		/// <summary>
		/// Any change in a source switch calls DisposeAssistantAndTestStream, whatever the new
		/// value.
		/// </summary>
		private void OnSourceUpdated(object sender, EventArgs e)
		{
			DisposeAssistantAndTestStream();
		}
	}

	/// <summary>
	/// A gain parameter in dB that maps onto native values 29 to 16383. The largest native value is
	/// 0 dB above the operating level. Native 29 gives 20·log10(16383/29) ≈ 55.04 dB, which matches
	/// the 55 dB span of the limits.
	/// </summary>
	public sealed class DeploymentLayoutRegistryTree : EmulatorEditorRegistryTree
	{
		private const ushort MinimumNativeValue = 29;
		private const ushort MaximumNativeValue = 16383;
		public const double urlMapAndcancelInitialized = 0;
		public const double currentPathAndcancelInitialized = 55;
		public const double childUserDataAndcancelInitialized = currentPathAndcancelInitialized;

		internal DeploymentLayoutRegistryTree(NetworkTokenRegistryTree network)
			: base(network)
		{
			// The limits are delegates, so they are recomputed from the current operating level
			// each time they are read. The initial value passed to JoinCommand is the lower limit
			// at construction time.
			CheckComponentAndTestStream = CreateLimits();

			JoinCommand(CheckComponentAndTestStream.LowerLimit());
		}

		/// <summary>
		/// When active, requests are blocked while OrderQueue refreshes the value, and a failed
		/// refresh is only traced. When inactive, whether the parameter is enabled follows
		/// CanSetValueInHost.
		/// </summary>
		internal void AddLineAndTestStream(bool active)
		{
			if (active) {
				IsActive = true;
				IsEnabled = true;
				RequestsBlocked = true;

				if (!OrderQueue()) {
					filterHandle.TraceEvent(TraceEventType.Error, 0, "{0} failed to refresh gain after mode changed", this);
				}

				RequestsBlocked = false;
			} else {
				IsActive = false;
				IsEnabled = CanSetValueInHost;
			}
		}

		/// <summary>
		/// Native value is 16383 / 10^(gain/20), with gain measured above the operating level. With
		/// an operating level of 0, 20 dB gives 16383/10 = 1638.3, which floors to 1638. 0 dB gives
		/// 16383.
		/// </summary>
		public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
		{
			double operatingLevel = RebuildCommandAndTestStream();
			double gain = formattedValue - operatingLevel - urlMapAndcancelInitialized;
			double ratio = Math.Pow(10, gain / 20);
			double rawValue = MaximumNativeValue / ratio;
			// A negative gain makes the ratio less than 1, so rawValue exceeds 16383. Math.Min
			// caps it first so that Convert.ToUInt16 cannot overflow.
			ushort value = Convert.ToUInt16(Math.Floor(Math.Min(rawValue, (double) MaximumNativeValue)));
			nativeValue = Utils.TextFileInvokerStubLoader.ConnectWindow<ushort>(value, MinimumNativeValue, MaximumNativeValue);

			if (filterHandle.Switch.ShouldTrace(TraceEventType.Verbose)) {
				filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ConvertToHardwareValue({1}dB): returning {2} (OpLvl: {3}dBu)", this, formattedValue.ToString("F2"), nativeValue, operatingLevel.ToString("F2"));
			}

			return true;
		}

		/// <summary>
		/// Inverse of the conversion above. Native 1638 gives 20·log10(16383/1638) ≈ 20.002 dB, so
		/// a round trip can drift slightly because of the Floor.
		/// </summary>
		public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
		{
			ushort value = Utils.TextFileInvokerStubLoader.ConnectWindow<ushort>(nativeValue, MinimumNativeValue, MaximumNativeValue);
			double ratio = MaximumNativeValue / Convert.ToDouble(value);
			double gain = 20 * Math.Log(ratio, 10);
			double operatingLevel = RebuildCommandAndTestStream();
			formattedValue = gain + operatingLevel + urlMapAndcancelInitialized;

			if (filterHandle.Switch.ShouldTrace(TraceEventType.Verbose)) {
				filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ConvertFromHardwareValue({1}): returning {2}dB (OpLvl: {3}dBu, gain: {4}dB)", this, nativeValue, formattedValue.ToString("F2"), operatingLevel.ToString("F2"), gain.ToString("F2"));
			}

			return true;
		}

		public override string Name {
			get {
				return ActivatorQueueRegistryTree.Gain.ToString();
			}
		}

		/// <summary>
		/// The lower limit is the operating level itself, since the added constant is zero.
		/// </summary>
		private double GetLowerLimit()
		{
			double operatingLevel = RebuildCommandAndTestStream();
			return operatingLevel + urlMapAndcancelInitialized;
		}

		/// <summary>
		/// Upper limit is 55 dB above the lower limit. For example, with an operating level of 4,
		/// the limits are 4 and 59.
		/// </summary>
		private double GetUpperLimit()
		{
			double operatingLevel = RebuildCommandAndTestStream();
			return operatingLevel + urlMapAndcancelInitialized + childUserDataAndcancelInitialized;
		}

		private DiskOptionsRegistryTree CreateLimits()
		{
			DiskOptionsRegistryTree limits = new DiskOptionsRegistryTree();
			limits.LowerLimit = GetLowerLimit;
			limits.UpperLimit = GetUpperLimit;
			return limits;
		}
	}
}
