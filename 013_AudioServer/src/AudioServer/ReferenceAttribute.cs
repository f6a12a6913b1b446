/*
 * Builds and owns the routing controls that feed one processing path into destination buses. For
 * each route configuration, the constructor creates a route-in assigner function, optional
 * per-bus-type pan, gain and feed-point controls, and one ResourceTree section for every instance
 * of the destination bus type. Everything is kept in dictionaries keyed by destination regularity.
 * Callers look sections up by bus type and instance, and get null, false, an empty array or 1 when
 * nothing matches. Fader-block events, feed changes reported by RegistryContext and DSP enable or
 * disable calls are each passed on to every section of the bus types concerned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlocks.BusSettings;
using PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
	internal class ReferenceAttribute : ProcessingBlock, ActionStream, XmlFileResolver, ProcessTree, SelectionInfo
	{
		/// <summary>
		/// Shared trace source for routing errors and information; only warnings and above are
		/// enabled by default.
		/// </summary>
		public static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("BusRoutingBlock", SourceLevels.Warning);

		/// <summary>
		/// Fallback list of valid feed points, used when a destination bus type has no entry in the
		/// validFeedPoints argument.
		/// </summary>
		private static readonly BusFeedPoint[] DefaultValidFeedPoints = { BusFeedPoint.AdHoc };
		private static readonly RealValueEventArgs Gain0dB = new RealValueEventArgs(0);
		/// <summary>
		/// Both gain constants are shared, immutable event-argument instances passed as the minimum
		/// of a gain range.
		/// </summary>
		private static readonly RealValueEventArgs GainOff = new RealValueEventArgs(-10000);

		/// <summary>
		/// Stays -1 unless the block has a slave regularity; see RebuildContext in the constructor.
		/// </summary>
		private readonly int storeIndex = -1;
		private readonly QueueSettings path;
		/// <summary>
		/// Not readonly because AttachResources replaces it whenever the path's format changes on a
		/// slave block.
		/// </summary>
		private Package masterPath;
		private readonly PanSection pathPanSection;

		private readonly TemplateLoader faderBlock;

		private readonly ProcessingBlockType blockType;

		/// <summary>
		/// Destination bus type, then bus instance number, then the routing section for that
		/// instance; most lookups in this class go through this map.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, Dictionary<int, ResourceTree>> sections = new Dictionary<AssignerRegularity, Dictionary<int, ResourceTree>>();
		private readonly Dictionary<AssignerRegularity, PanSection> busTypePanSections = new Dictionary<AssignerRegularity, PanSection>();
		private readonly Dictionary<AssignerRegularity, SolutionDesigner> busTypeLocalPans = new Dictionary<AssignerRegularity, SolutionDesigner>();
		private readonly Dictionary<AssignerRegularity, BookmarkQueue> busTypeGains = new Dictionary<AssignerRegularity, BookmarkQueue>();
		/// <summary>
		/// Holds an entry only for bus types whose feed point is set per type, not per bus.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, RegistryContext> routeFeeds = new Dictionary<AssignerRegularity, RegistryContext>();

		private readonly List<AssignerRegularity> muteOnPathCutBusTypes = new List<AssignerRegularity>();
		private readonly List<AssignerRegularity> preFadeMuteOnFaderOffBusTypes = new List<AssignerRegularity>();
		private readonly List<AssignerRegularity> preFadeMuteOnFaderOnBusTypes = new List<AssignerRegularity>();
		/// <summary>
		/// Distinct union of the two pre-fade-mute lists, built once at the end of the constructor.
		/// </summary>
		private readonly List<AssignerRegularity> preFadeMuteBusTypes;
		private readonly List<AssignerRegularity> perBusControlEnableBusTypes = new List<AssignerRegularity>();

		private bool updatePathLiveOnRouteChanged;

		/// <summary>
		/// Starts true, so DSP processing counts as disabled until SelectionInfo.IncreaseActivity
		/// runs.
		/// </summary>
		private bool dspProcessingDisabled = true;

		public ReferenceAttribute(AssignerRegularity regularity, int regular, QueueSettings path, AutoSection autoSection,
			IEnumerable<ActivatorQueue> routeConfigs, IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> validFeedPoints,
			ProcessingBlockType blockType) :
			base(regularity, regular, autoSection, LedColourType.Default)
		{
			// path, routeConfigs and validFeedPoints must all be non-null.
			PriroraAssert.Assert(path != null);
			PriroraAssert.Assert(routeConfigs != null);
			PriroraAssert.Assert(validFeedPoints != null);

			this.path = path;
			this.blockType = blockType;

			if (this.Regularity.IsMasterRegularity())
			{
				// This is null when the block is a master but path is not a Package; slave blocks
				// fill it in later through AttachResources.
				this.masterPath = path as Package;
			}

			// The main pan section is taken from the path's bus-in pan block if that block is a
			// PanProcessingBlock, and stays null otherwise.
			if (path.GetProcessingBlock(ProcessingBlockType.PansBusIn) is PanProcessingBlock ppbIn)
			{
				this.pathPanSection = ppbIn.PanSection;
			}

			// A store page is loaded only for slave regularities.
			if (this.RebuildContext())
			{
				this.storeIndex = Singleton<AspectAttribute>.Instance.LoadPage(blockType);
			}

			bool hasBusPans = false;

			// Each destination regularity may appear only once, because every per-type dictionary
			// is filled with Add, which throws on a repeated key.
			foreach (ActivatorQueue routeConfig in routeConfigs)
			{
				AssignerRegularity destRegularity = routeConfig.DestMasterRegularity;

				bool perBusIndependentPanning = routeConfig.PerBusIndependentPanning;
				bool perBusTypeIndependentPanning = routeConfig.PerBusTypeIndependentPanning;
				bool perBusVariableGain = routeConfig.PerBusVariableGain;
				bool perBusTypeVariableGain = routeConfig.PerBusTypeVariableGain;
				bool perBusConfigurableFeedPoint = routeConfig.PerBusConfigurableFeedPoint;
				// A single shared feed control is built only when the feed point is not
				// configurable per bus.
				bool busConfigurableFeed = !perBusConfigurableFeedPoint;
				bool subtractiveMode = routeConfig.SubtractiveMode;
				PathProcessingLocation? feedPathProcessingLocation = routeConfig.FeedPathProcessingLocation;
				// When the configuration leaves InitialInState unset, the in-state starts equal to
				// subtractiveMode.
				bool initialInState = routeConfig.InitialInState ?? subtractiveMode;
				bool initialGain0dB = routeConfig.InitialGain0dB;

				// Gain can be variable per bus or per bus type, but not both. A per-bus
				// configurable feed point cannot be combined with a feed path processing location.
				PriroraAssert.Assert(!(perBusVariableGain && perBusTypeVariableGain));
				PriroraAssert.Assert(!perBusConfigurableFeedPoint || !feedPathProcessingLocation.HasValue);

				AutoSection sectionAutoSection = routeConfig.AutoSection ?? this.AutoSection;

				BusFeedPoint[] validFeedPointsForBusType =
					validFeedPoints.TryGetValueOrDefault(destRegularity, DefaultValidFeedPoints);

				// The first valid feed point becomes the initial feed, so each array in
				// validFeedPoints must hold at least one entry.
				BusFeedPoint busFeed = validFeedPointsForBusType[0];

				LedColourType ledColour = GetDefaultColour(destRegularity);

				Dictionary<int, ResourceTree> busSections = new Dictionary<int, ResourceTree>();

				// One route-in assigner function is created per destination type and passed to
				// every section of that type below.
				var routeIn = new InRegularsFunction(destRegularity + "RouteInRegulars",
					regularity, regular, 0, destRegularity,
					subtractiveMode, initialInState);
				this.StoreAssignerFunction(routeIn);

				if (perBusTypeIndependentPanning)
				{
					// Per-type independent panning adds an input-only pan section and a local-pan
					// switch, both registered with this block.
					this.busTypePanSections.Add(destRegularity,
						new PanSection(regularity, regular, this, destRegularity.ToString(), 0, sectionAutoSection, ledColour,
							hasInput: true, hasPans: false, hasLinkPans: false, hasLfePan: false,
							isInputOnly: true));

					var localPan = new SolutionDesigner(destRegularity + "LocalPan",
						regularity, regular, 0, destRegularity,
						destRegularity.FullDisplayName(),
						this, sectionAutoSection);
					this.busTypeLocalPans.Add(destRegularity, localPan);
					this.StoreFunction(localPan, ledColour);
				}

				if (perBusTypeVariableGain)
				{
					// The per-type gain range minimum is Gain0dB when the route starts at unity or
					// is subtractive, and GainOff otherwise.
					RealValueEventArgs gainRangeMinOut = initialGain0dB || subtractiveMode ? Gain0dB : GainOff;

					var busGain = new BookmarkQueue(destRegularity + "RouteGain",
						regularity, regular, 0, destRegularity,
						gainRangeMinOut,
						this, sectionAutoSection);
					this.busTypeGains.Add(destRegularity, busGain);
					this.StoreFunction(busGain, ledColour);
				}

				if (busConfigurableFeed)
				{
					var addressingContext = new RegistryContext(
						this, destRegularity, busFeed, validFeedPointsForBusType, sectionAutoSection, feedPathProcessingLocation);
					this.routeFeeds.Add(destRegularity, addressingContext);
				}

				if (routeConfig.UseDestMuteOnPathCut)
				{
					this.muteOnPathCutBusTypes.Add(destRegularity);
				}

				if (routeConfig.UseDestPreFadeMuteOnFaderOff)
				{
					this.preFadeMuteOnFaderOffBusTypes.Add(destRegularity);
				}

				if (routeConfig.UseDestPreFadeMuteOnFaderOn)
				{
					this.preFadeMuteOnFaderOnBusTypes.Add(destRegularity);
				}

				if (routeConfig.UseDestPerBusControlEnable)
				{
					this.perBusControlEnableBusTypes.Add(destRegularity);
				}

				// This gives null when gain is not variable per bus. Otherwise it follows the same
				// rule as above: for example, subtractiveMode true gives Gain0dB, while both flags
				// false gives GainOff.
				RealValueEventArgs gainRangeMin =
					perBusVariableGain ? initialGain0dB || subtractiveMode ? Gain0dB : GainOff : null;

				// Min and Max are both inclusive. For example, Min 1 and Max 4 create four
				// sections keyed 1 to 4.
				for (int instance = destRegularity.Min(); instance <= destRegularity.Max(); ++instance)
				{
					busSections.Add(instance, new ResourceTree(regularity, regular, destRegularity, instance, this,
						busFeed, validFeedPointsForBusType,
						perBusIndependentPanning, perBusVariableGain, perBusConfigurableFeedPoint, subtractiveMode, initialInState,
						gainRangeMin, sectionAutoSection, ledColour, routeIn));
				}

				this.StoreAssignerFunction(
					new ToolbarScope(destRegularity + "AllRouteIn",
						regularity, regular, 0, destRegularity,
						this, ledColour));

				// The all-route-gain assigner is created only when each bus has its own gain.
				if (perBusVariableGain)
				{
					this.StoreAssignerFunction(
						new EditorDesigner(destRegularity + "AllRouteGain",
							regularity, regular, 0, destRegularity,
							this, ledColour));
				}

				// This flag becomes true if any route uses per-bus independent panning, and it
				// decides the pan-copy step at the end of the constructor.
				hasBusPans |= perBusIndependentPanning;

				this.sections.Add(destRegularity, busSections);
			}

			// Union removes duplicates, so a bus type listed for both fader-off and fader-on
			// muting is handled once per fader event.
			this.preFadeMuteBusTypes = preFadeMuteOnFaderOffBusTypes.Union(preFadeMuteOnFaderOnBusTypes).ToList();

			// Slave blocks reattach their sections when the path's format changes; the cast
			// requires path to be an EditorStream.
			if (regularity.IsSlaveRegularity())
			{
				((EditorStream)this.DisposeResource).FormatComponentChangedEvent += this.AttachResources;
			}

			this.faderBlock = path.GetProcessingBlock(ProcessingBlockType.FaderBlock) as TemplateLoader;

			if (this.faderBlock != null)
			{
				// Handlers are subscribed only when some bus type asked for that behaviour, so a
				// block without such types never receives these events.
				if (this.muteOnPathCutBusTypes.Count > 0)
				{
					this.faderBlock.rootManagerAndcurrentKeywords += this.OnPathCutChanged;
				}

				if (this.preFadeMuteBusTypes.Count > 0)
				{
					this.faderBlock.rootCaptionAndcurrentKeywords += this.OnFaderStateChanged;
				}
			}
			else
			{
				// Without a fader block, path-cut and fader-state muting stay inactive; the
				// condition is only logged.
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"Failed to find fader block for {0} {1}",
					this.Regularity, this.Regular);
			}

			if (Options.Options.HasPathLive)
			{
				this.UpdatePathLiveOnRouteChanged = ToolboxSettings.ConnectEmulator(regularity);
			}

			// Enable CopySendPansFromPathMainPans function if needed.
			if ((this.pathPanSection != null) & hasBusPans)
			{
				CopySendPansFromPathMainPansSwitchFunction.DisableStore(this);
			}
		}

		public int EnableStore => this.storeIndex;

		public QueueSettings DisposeResource => this.path;

		public Package DisableMenu => this.masterPath;

		public PanSection ClearActivity => this.pathPanSection;

		public IEnumerable<PanSection> CheckStore => this.busTypePanSections.Values;

		/// <summary>
		/// Flattens every section of every bus type, takes each section's CloneDialog and drops the
		/// nulls.
		/// </summary>
		public IEnumerable<PanSection> FindTemplate => this.sections.Values.SelectMany(ch => ch.Values).Select(sec => sec.CloneDialog).WhereNotNull();

		public TemplateLoader ShowBuilder => this.faderBlock;
		public ProcessingBlockType QuotePartition => this.blockType;

		public bool UpdatePathLiveOnRouteChanged { get { return this.updatePathLiveOnRouteChanged; } private set { this.updatePathLiveOnRouteChanged = value; } }
		public bool DspProcessingDisabled { get { return this.dspProcessingDisabled; } private set { this.dspProcessingDisabled = value; } }


		/// <summary>
		/// Looks up the standard colour for a master bus type and falls back to the default LED
		/// colour.
		/// </summary>
		private static LedColourType GetDefaultColour(AssignerRegularity busType)
		{
			return ColourConstants.MasterRegularityDefaultColours.TryGetValueOrDefault(busType, LedColourType.Default);
		}

		/// <summary>
		///      Gets the slots for the given bus type instance.
		/// </summary>
		/// <param name="busType"> Type of the bus. </param>
		/// <returns> The slots. </returns>
		public MenuItemTree[] CloseCommand(AssignerRegularity busType)
		{
			// Unknown bus types are logged as errors and give an empty array, never null.
			if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busTypes))
			{
				return busTypes.Values.ToArray();
			}
			else
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"BusRoutingSectionsForBusType called for bus type {0} but there aren't any.",
					busType);
				return Array.Empty<MenuItemTree>();
			}
		}

		/// <summary>
		///      Gets a value indicating whether the bus in switch is true (or false, if subtractive).
		/// </summary>
		/// <param name="busType"> Type of the bus. </param>
		/// <param name="instance"> The instance. </param>
		/// <returns> A value indicating whether the bus in switch is true/false with subtractive. </returns>
		public bool? ReduceToolbar(AssignerRegularity busType, int instance)
		{
			// Returns null when the bus type or instance is unknown, which lets callers tell a
			// missing bus apart from a switch that is off.
			if (this.sections.TryGetValue(busType, out var busTypes) &&
			    busTypes.TryGetValue(instance,
				    out var slot))
			{
				return slot.TestCommand().CurrentBoolValue.BoolValue;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		///      Sets a new value for the bus in switch.
		/// </summary>
		/// <param name="busType"> Type of the bus. </param>
		/// <param name="instance"> The instance. </param>
		/// <param name="value"> True if the switch should be on, false if it should be off. </param>
		/// <returns> True if a setting was forced, false if there was an error. </returns>
		public bool AddOutline(AssignerRegularity busType, int instance, bool value)
		{
			// Sets the value with Client as the origin. Unlike ExitAddin, a missing bus only
			// returns false and logs nothing.
			bool forceSuccess = false;

			if (this.sections.TryGetValue(busType, out var busTypes) &&
			    busTypes.TryGetValue(instance,
				    out var slot))
			{
				slot.TestCommand()
					.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(value), false, FunctionNewValueOrigin.Client);
				forceSuccess = true;
			}

			return forceSuccess;
		}

		/// <summary>
		///      Switches between inverse and non-inverse states of the bus in switch and then sets to either the preferred (if
		///      defined) or existing in-state.
		/// </summary>
		/// <param name="busType"> Type of the bus. </param>
		/// <param name="instance"> The instance. </param>
		/// <param name="inverse"> The inverse state, true for inverse. </param>
		/// <param name="value"> The new value, or null to force to the same value. </param>
		public void ExitAddin(AssignerRegularity busType, int instance, bool? inverse, bool? value)
		{
			bool forceSuccess = false;

			// Passes inverse and value straight to the section's switch; a failed lookup is only
			// logged.
			if (this.sections.TryGetValue(busType, out var busTypes) &&
			    busTypes.TryGetValue(instance,
				    out var slot))
			{
				slot.TestCommand().DisposePlugin(inverse, value);
				forceSuccess = true;
			}

			if (!forceSuccess)
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"ForceBusInSwitchState failed to force state for {0} {1} to {2} {3}.",
					this.Regularity, this.Regular, busType, instance);
			}
		}

		public void EditCondition(AssignerRegularity busType, int instance, 
			LedColourType? colour = null)
		{
			// When colour is null, the default colour of the bus type is used.
			LedColourType ledColour = colour ?? GetDefaultColour(busType);
			bool foundBus = false;

			if (this.sections.TryGetValue(busType, out var busTypes) &&
			    busTypes.TryGetValue(instance,
				    out var slot))
			{
				foundBus = true;
				slot.IncreaseQueue(ledColour);
			}

			if (!foundBus)
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"SetColourForFeedToBus failed to find section for {0} {1}.",
					busType, instance);
			}
		}

		/// <summary>
		/// Returns true for slave regularities; the constructor uses this to decide whether to load
		/// a store page.
		/// </summary>
		public bool RebuildContext()
		{
			return this.Regularity.IsSlaveRegularity();
		}

		/// <summary>
		/// The next four predicates report the per-type options recorded from the route
		/// configurations in the constructor.
		/// </summary>
		public bool CleanGroup(AssignerRegularity busType)
		{
			return this.muteOnPathCutBusTypes.Contains(busType);
		}

		public bool ReplaceAspect(AssignerRegularity busType)
		{
			return this.preFadeMuteOnFaderOffBusTypes.Contains(busType);
		}

		public bool ChangeStream(AssignerRegularity busType)
		{
			return this.preFadeMuteOnFaderOnBusTypes.Contains(busType);
		}

		public bool HideDevice(AssignerRegularity busType)
		{
			return this.perBusControlEnableBusTypes.Contains(busType);
		}

		/// <summary>
		/// Converts the per-type gain from dB with ProcessingBlockUtils.DBToGain, and returns 1
		/// when the bus type has no per-type gain function.
		/// </summary>
		public double SaveTeltanex(AssignerRegularity busType)
		{
			return this.busTypeGains.TryGetValue(busType, out BookmarkQueue gainFunction)
				? ProcessingBlockUtils.DBToGain(gainFunction.CurrentRealValue.RealValue)
				: 1;
		}

		public PanSection CloseMemory(AssignerRegularity busType)
		{
			// Returns null when the bus type has no per-type pan section.
			this.busTypePanSections.TryGetValue(busType, out var busPan);
			return busPan;
		}

		public bool CloseDirectory(AssignerRegularity busType)
		{
			bool value = false;

			// Returns false when the bus type has no local-pan switch.
			if (this.busTypeLocalPans.TryGetValue(busType, out var busLocalPan))
			{
				value = busLocalPan.CurrentBoolValue.BoolValue;
			}

			return value;
		}

		public ActionFactory ReduceAssistant(AssignerRegularity busType)
		{
			ActionFactory busFeed = null;

			// Returns null for bus types whose feed is configured per bus, because they have no
			// RegistryContext.
			if (this.routeFeeds.TryGetValue(busType, out RegistryContext routeFeed))
			{
				busFeed = routeFeed.BusFeed;
			}

			return busFeed;
		}

		/// <summary>
		/// Runs on the path's format-change event and only on slave blocks. It re-reads the master
		/// path, which may become null, before asking every section to reattach.
		/// </summary>
		private void AttachResources()
		{
			var pathFormatter = ((EditorStream)this.DisposeResource).BatchBuildDatabase();
			this.masterPath = pathFormatter == null ? null : pathFormatter.FindBuilder;

			foreach (ResourceTree sectionForBusType in this.sections.SelectMany(kvp => kvp.Value.Values))
			{
				sectionForBusType.AttachResource();
			}
		}

		/// <summary>
		/// Fader-block path-cut handler: each section of every bus type that opted into muting on
		/// path cut gets BatchBuildAssistant.
		/// </summary>
		private void OnPathCutChanged(object sender, EventArgs e)
		{
			foreach (AssignerRegularity busType in this.muteOnPathCutBusTypes)
			{
				if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busSections))
				{
					foreach (ResourceTree section in busSections.Values)
					{
						section.BatchBuildAssistant();
					}
				}
			}
		}

		/// <summary>
		/// Fader-state handler: each section of every bus type in the merged pre-fade-mute list
		/// gets ViewAddin.
		/// </summary>
		private void OnFaderStateChanged(object sender, EventArgs e)
		{
			foreach (AssignerRegularity busType in this.preFadeMuteBusTypes)
			{
				if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busSections))
				{
					foreach (ResourceTree section in busSections.Values)
					{
						section.ViewAddin();
					}
				}
			}
		}

		/// <summary>
		/// Applies InsertNetwork to every section of the bus type and logs an error when the type
		/// has no sections.
		/// </summary>
		public void CleanPackage(AssignerRegularity busType)
		{
			if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busTypes))
			{
				foreach (ResourceTree slot in busTypes.Values)
				{
					slot.InsertNetwork();
				}
			}
			else
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"UpdateBusTypeGain failed to find sections for {0}", busType);
			}
		}

		/// <summary>
		/// For each section, GenerateCondition runs before InsertNetwork.
		/// </summary>
		public void LoadBitmap(AssignerRegularity busType)
		{
			if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busTypes))
			{
				foreach (ResourceTree slot in busTypes.Values)
				{
					slot.GenerateCondition();
					slot.InsertNetwork();
				}
			}
			else
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"UpdateBusTypeIndependentPanState failed to find sections for {0}", busType);
			}
		}

		/// <summary>
		/// Reached through RegistryContext's IHasConfigurableFeed.UpdateFeedSource, so a shared
		/// per-type feed change reaches every section of that type.
		/// </summary>
		private void UpdateBusTypeFeedSlots(AssignerRegularity busType)
		{
			if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busTypes))
			{
				foreach (ResourceTree slot in busTypes.Values)
				{
					slot.UpdateFeedSource();
				}
			}
			else
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"UpdateBusTypeFeedSlots failed to find sections for {0}", busType);
			}
		}

		/// <summary>
		/// Reached through RegistryContext when its feed path raises FeedRelativeToFaderChanged.
		/// Each section's ProcessClient is called with this block as the sender.
		/// </summary>
		private void OnFeedRelativeToFaderChanged(AssignerRegularity busType)
		{
			if (this.sections.TryGetValue(busType, out Dictionary<int, ResourceTree> busTypes))
			{
				foreach (ResourceTree slot in busTypes.Values)
				{
					slot.ProcessClient(this, EventArgs.Empty);
				}
			}
			else
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"OnFeedRelativeToFaderChanged failed to find sections for {0}", busType);
			}
		}

		/// <summary>
		/// The source and destination are looked up independently, so both failures are logged when
		/// both are missing. The copy runs only when both sections are found.
		/// </summary>
		void XmlFileResolver.CleanDrive(AssignerRegularity sourceBusType, int sourceInstance,
			AssignerRegularity destBusType, int destInstance)
		{
			ResourceTree source = null;
			ResourceTree dest = null;

			if (!this.sections.TryGetValue(sourceBusType, out var sourceSections))
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"CopyBusFeed failed to find source sections with regularity {0} within {1}", sourceBusType,
					this.DisposeResource);
			}
			else if (!sourceSections.TryGetValue(sourceInstance, out source))
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"CopyBusFeed failed to find source section regularity {0} regular {1} within {2}", sourceBusType,
					sourceInstance, this.DisposeResource);
			}

			if (!this.sections.TryGetValue(destBusType, out var destSections))
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"CopyBusFeed failed to find dest sections with regularity {0} within {1}", destBusType,
					this.DisposeResource);
			}
			else if (!destSections.TryGetValue(destInstance, out dest))
			{
				ReferenceAttribute.queryHeader.TraceEvent(TraceEventType.Error, 0,
					"CopyBusFeed failed to find dest section regularity {0} regular {1} within {2}", destBusType,
					destInstance, this.DisposeResource);
			}

			if (source != null && dest != null)
			{
				dest.QuoteAssistant(source);
			}
		}

		/// <summary>
		/// Missing sections are traced as information rather than errors, and the method then
		/// returns false.
		/// </summary>
		public bool CloseClient(AssignerRegularity busType, int instance)
		{
			bool value = false;

			if (!this.sections.TryGetValue(busType, out var destSections))
			{
				ReferenceAttribute.queryHeader.TraceInformation(
					"CopyMainPanToSectionPan failed to find dest sections with regularity {0} within {1}", busType,
					this.DisposeResource);
			}
			else if (!destSections.TryGetValue(instance, out ResourceTree destSection))
			{
				ReferenceAttribute.queryHeader.TraceInformation(
					"CopyMainPanToSectionPan failed to find dest section regularity {0} regular {1} within {2}", busType,
					instance, this.DisposeResource);
			}
			else if (destSection != null)
			{
				value = destSection.CloseClient();
			}

			return value;
		}

		#region ActionStream Members

		/// <summary>
		/// Builds a fixed-layout list with one slot for each regular of every regularity in
		/// FunctionSet.BusRegularitiesForFaderGrouping. Gaps are filled with null so positions stay
		/// aligned. For example, with two regularities of four regulars each, the list has eight
		/// entries, and a regularity that is not routed contributes four nulls.
		/// </summary>
		IReadOnlyList<GenericFunction> ActionStream.UncheckDialog
		{
			get
			{
				List<GenericFunction> result =
					new List<GenericFunction>(FunctionSet.NumRegularsForFaderGrouping);

				foreach (AssignerRegularity regularity in FunctionSet.BusRegularitiesForFaderGrouping)
				{
					this.sections.TryGetValue(regularity, out var busSections);

					foreach (int regular in regularity.AllRegulars())
					{
						if (busSections != null)
						{
							busSections.TryGetValue(regular, out ResourceTree section);

							if (section != null)
							{
								result.Add(section.GainFunction);
							}
							else
							{
								// Only a bus type that is routed but lacks this instance is
								// logged; a bus type that is not routed at all is expected to be
								// missing.
								result.Add(null);

								ReferenceAttribute.queryHeader.TraceEvent(
									TraceEventType.Error, 0, "Failed to find Section for {0} {1}", regularity, regular);
							}
						}
						else
						{
							result.Add(null);
						}
					}
				}

				return result;
			}
		}

		#endregion
		#region SelectionInfo Members

		/// <summary>
		/// Clears the disabled flag first, then notifies every section, and always returns true.
		/// </summary>
		bool SelectionInfo.IncreaseActivity()
		{
			this.DspProcessingDisabled = false;
			this.UpdateDspProcessingDisabled();
			return true;
		}

		void SelectionInfo.QuotePlugin()
		{
			this.DspProcessingDisabled = true;
			this.UpdateDspProcessingDisabled();
		}

		/// <summary>
		/// Calls DisableComponent on every section of every bus type, whichever way the flag was
		/// just set.
		/// </summary>
		private void UpdateDspProcessingDisabled()
		{
			foreach (Dictionary<int, ResourceTree> busSections in this.sections.Values)
			{
				foreach (ResourceTree section in busSections.Values)
				{
					section.DisableComponent();
				}
			}
		}

		#endregion

		/// <summary>
		/// Writes one console line per shared route feed, prefixed by indent. RegistryTable feeds
		/// show their connection; plain feeds show their ProcessAddin value.
		/// </summary>
		public void DisconnectSymbol(string indent)
		{
			foreach (var kvp in this.routeFeeds)
			{
				AssignerRegularity busType = kvp.Key;
				ActionFactory busFeed = kvp.Value.BusFeed;

				Console.WriteLine("{0}{1}: {2}", indent, busType.ToDescription(),
					busFeed is RegistryTable routeFeedWithPath
						? $"Processing switch: {routeFeedWithPath.ReplaceConnection()}"
						: $"Simple switch: FeedSlot {busFeed.ProcessAddin}");
			}
		}

		#region Nested Type: ActivatorQueue

		/// <summary>
		/// Settings for routing to one destination master regularity. All flags default to false; a
		/// null AutoSection means the owner's AutoSection is used, and a null InitialInState means
		/// the in-state follows SubtractiveMode.
		/// </summary>
		public class ActivatorQueue
		{
			private AssignerRegularity destMasterRegularity;
			private bool perBusIndependentPanning;
			private bool perBusTypeIndependentPanning;
			private bool perBusVariableGain;
			private bool perBusTypeVariableGain;
			private bool perBusConfigurableFeedPoint;
			private bool subtractiveMode;
			private bool useDestMuteOnPathCut;
			private bool useDestPreFadeMuteOnFaderOff;
			private bool useDestPreFadeMuteOnFaderOn;
			private readonly bool useDestPerBusControlEnable;
			private AutoSection? autoSection;
			private PathProcessingLocation? feedPathProcessingLocation;
			private bool initialGain0dB;
			private bool? initialInState;

			public ActivatorQueue(
				AssignerRegularity destMasterRegularity,
				AutoSection? autoSection,
				bool perBusIndependentPanning = false,
				bool perBusTypeIndependentPanning = false,
				bool perBusVariableGain = false,
				bool perBusTypeVariableGain = false,
				bool perBusConfigurableFeedPoint = false,
				bool subtractiveMode = false,
				bool useDestMuteOnPathCut = false,
				bool useDestPreFadeMuteOnFaderOff = false,
				bool useDestPreFadeMuteOnFaderOn = false,
				bool useDestPerBusControlEnable = false,
				PathProcessingLocation? feedPathProcessingLocation = null,
				bool initialGain0dB = false,
				bool? initialInState = null)
			{
				this.DestMasterRegularity = destMasterRegularity;
				this.AutoSection = autoSection;

				this.PerBusIndependentPanning = perBusIndependentPanning;
				this.PerBusTypeIndependentPanning = perBusTypeIndependentPanning;
				this.PerBusVariableGain = perBusVariableGain;
				this.PerBusTypeVariableGain = perBusTypeVariableGain;
				this.PerBusConfigurableFeedPoint = perBusConfigurableFeedPoint;
				this.SubtractiveMode = subtractiveMode;

				this.UseDestMuteOnPathCut = useDestMuteOnPathCut;
				this.UseDestPreFadeMuteOnFaderOff = useDestPreFadeMuteOnFaderOff;
				this.UseDestPreFadeMuteOnFaderOn = useDestPreFadeMuteOnFaderOn;
				this.useDestPerBusControlEnable = useDestPerBusControlEnable;

				this.FeedPathProcessingLocation = feedPathProcessingLocation;
				this.InitialGain0dB = initialGain0dB;
				this.InitialInState = initialInState;
			}

			public AssignerRegularity DestMasterRegularity { get { return this.destMasterRegularity; } private set { this.destMasterRegularity = value; } }

			public bool PerBusIndependentPanning { get { return this.perBusIndependentPanning; } private set { this.perBusIndependentPanning = value; } }

			public bool PerBusTypeIndependentPanning { get { return this.perBusTypeIndependentPanning; } private set { this.perBusTypeIndependentPanning = value; } }

			public bool PerBusVariableGain { get { return this.perBusVariableGain; } private set { this.perBusVariableGain = value; } }

			public bool PerBusTypeVariableGain { get { return this.perBusTypeVariableGain; } private set { this.perBusTypeVariableGain = value; } }

			public bool PerBusConfigurableFeedPoint { get { return this.perBusConfigurableFeedPoint; } private set { this.perBusConfigurableFeedPoint = value; } }

			public bool SubtractiveMode { get { return this.subtractiveMode; } private set { this.subtractiveMode = value; } }

			public bool UseDestMuteOnPathCut { get { return this.useDestMuteOnPathCut; } private set { this.useDestMuteOnPathCut = value; } }

			public bool UseDestPreFadeMuteOnFaderOff { get { return this.useDestPreFadeMuteOnFaderOff; } private set { this.useDestPreFadeMuteOnFaderOff = value; } }

			public bool UseDestPreFadeMuteOnFaderOn { get { return this.useDestPreFadeMuteOnFaderOn; } private set { this.useDestPreFadeMuteOnFaderOn = value; } }

			public bool UseDestPerBusControlEnable => this.useDestPerBusControlEnable;

			public AutoSection? AutoSection { get { return this.autoSection; } private set { this.autoSection = value; } }

			public PathProcessingLocation? FeedPathProcessingLocation { get { return this.feedPathProcessingLocation; } private set { this.feedPathProcessingLocation = value; } }

			public bool InitialGain0dB { get { return this.initialGain0dB; } private set { this.initialGain0dB = value; } }

			public bool? InitialInState { get { return this.initialInState; } private set { this.initialInState = value; } }
		}
		#endregion

		#region Nested Type: RegistryContext

		/// <summary>
		/// Shared feed-point selection for one destination bus type. It creates the feed function,
		/// registers the feed function's ListClient with the owning block, and forwards feed and
		/// fader-relative changes to the owner's sections of that type.
		/// </summary>
		public class RegistryContext : IHasConfigurableFeed
		{
			private IReadOnlyList<BusFeedPoint> validFeedPoints;

			private AutoSection autoSection;
			private ActionFactory busFeed;

			private readonly ReferenceAttribute owner;
			private readonly AssignerRegularity busType;

			public RegistryContext(ReferenceAttribute owner, AssignerRegularity busType,
				BusFeedPoint busFeed,
				BusFeedPoint[] validFeedPoints, AutoSection autoSection, PathProcessingLocation? feedPathProcessingLocation)
			{
				this.owner = owner;
				this.busType = busType;

				this.ValidFeedPoints = validFeedPoints;
				this.AutoSection = autoSection;

				string id = busType.ToString();

				// A RegistryTable is built when a feed path processing location is given, and a
				// plain ActionFactory otherwise. Both use the owner's path and this object as the
				// configurable-feed host.
				this.BusFeed = feedPathProcessingLocation.HasValue ?
					new RegistryTable(id + "RouteFeed",
						this.owner.Regularity, this.owner.Regular, 0, busFeed,
						this.owner.DisposeResource, this,
						feedPathProcessingLocation.Value)
					: new ActionFactory(id + "RouteFeed",
						this.owner.Regularity, this.owner.Regular, 0, busFeed,
						this.owner.DisposeResource, this);

				// The event subscription ties this object's lifetime to the feed path; the owner
				// handles the event through OnFeedRelativeToFaderChanged.
				var feedPath = this.BusFeed.ListClient;
				this.owner.StoreFunction(feedPath);
				feedPath.FeedRelativeToFaderChanged += this.OnFeedRelativeToFaderChanged;
			}

			public IReadOnlyList<BusFeedPoint> ValidFeedPoints { get { return this.validFeedPoints; } private set { this.validFeedPoints = value; } }

			public AutoSection AutoSection { get { return this.autoSection; } private set { this.autoSection = value; } }

			/// <summary>
			/// Feed settings from this object are filed under the RouteOut category.
			/// </summary>
			FileStorageCategory IHasConfigurableFeed.FileStorageCategory => FileStorageCategory.RouteOut;

			public ActionFactory BusFeed { get { return this.busFeed; } private set { this.busFeed = value; } }

			void IHasConfigurableFeed.UpdateFeedSource()
			{
				this.owner.UpdateBusTypeFeedSlots(this.busType);
			}

			private void OnFeedRelativeToFaderChanged(object sender, EventArgs e)
			{
				this.owner.OnFeedRelativeToFaderChanged(this.busType);
			}
		}

		#endregion
	}
}
