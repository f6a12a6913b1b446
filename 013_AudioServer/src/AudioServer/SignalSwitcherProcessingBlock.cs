/*
 * Builds one signal-switcher processing block per regular. Each block holds an A and a B input
 * source and one output, registers them for routing, and copies the per-leg routes of whichever
 * input the A/B function selects onto the output when a slot on that input changes. Routes live in
 * a 64-leg table that falls back to silence. The rest of the code defines solo functions: an
 * additive-solo switch, a solo-active flag, and a solo accessor that works out the solo gain for
 * each solo path and refreshes its instances when any solo path's values are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DisplayUtils;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Processing block root object.
	/// One instance of this per mirror/input pair.
	/// </summary>
	internal class NodeStream : ProcessingBlock, RoutedDomainNamesServer.IContext
	{
		/// <summary>
		/// Upper bound on legs. When UncheckQueue is called with no leg, it walks every leg from 0
		/// to 63.
		/// </summary>
		public const int valuesList = 64;

		private readonly VectorToken inputBFunction;				// This function is the A/B indicator

		private readonly CommandFactory legsFunction;					// This provides the number of legs in use

		// Mapping of the SignalSwitcherSources by the Processing block and input type
		private readonly Dictionary<SignalSwitcherInputType, ReferenceStack> inputSources;

		// This is the output of the signal switcher
		private readonly WindowResolver output;

		// No slave name servers
		private static readonly IEnumerable<RoutedDomainNamesServer> noSlaves = new RoutedDomainNamesServer[0];

		/// <summary>
		/// Processing block constructor.
		/// </summary>
		/// <param name="processingBlockNumber"></param>
		public NodeStream(int processingBlockNumber)
			: base(
				AssignerRegularity.PerSignalSwitcher,
				processingBlockNumber,
				AutoSection.SignalSwitcher,
				LedColourType.NotSet,
				true,
				false)
		{
			// Create the specific input sources
			inputSources = new Dictionary<SignalSwitcherInputType, ReferenceStack>();

			// Creates one source per input type, each keyed by its type. CurrentSource later looks
			// up InputA and InputB, so this set must include both. Dictionary.Add throws if a type
			// appears twice.
			foreach (SignalSwitcherInputType type in ClientToken.nameToken)
			{
				ReferenceStack source = new ReferenceStack(type);
				// Every source raises slot changes here, and OnSlotChanged then ignores those from
				// the input that is not selected.
				source.InputSlotChanged +=
					OnSlotChanged;

				inputSources.Add(type, source);
			}

			// Create the output
			output = new WindowResolver();
			
			// Create the In A / In B function			
			StoreFunction(inputBFunction = new VectorToken(processingBlockNumber, this));

			// Create the number of legs function.
			StoreFunction(legsFunction = new CommandFactory(processingBlockNumber, this));

			// Create the press and hold switch for the A/B function
			new PressHoldSwitch(InputBFn.GenericAssignerFunction.Id, "PressHold." + InputBFn.GenericAssignerFunction.Id.Name, false);

			//Create a virtual device tied to this block to allow emulation of this device 
			new EmulatorService(this);

			// Set initalisation and internal routing
			CloneMemory();
			// Get the LocalAudioIORegistry instance
			LocalAudioIORegistry registry = LocalAudioIORegistry.Instance;

			// Make up our registration information
			AudioSlotIORange info = new AudioSlotIORange(
				Regularity.ToSubHostId(),
				Regular)
			{
				Dests = inputSources.Values,
				Sources = new IDspSource[] { output },
				SlotName = Regular.ToString()
			};

			// Register the routable range
			registry.Register(info);

			// Create the routed domain names server context
			RoutedDomainNamesServer routingBase = new RoutedDomainNamesServer(this,   // Info interface
																			  new NamedRoutePoint[0],	// No Master Names
																			  inputSources.Values.Select(s => NamedRoutePoint.BuildFromRoutable(s)));	// Input Names
																						  
			// Register input with the routing
			foreach (ReferenceStack source in inputSources.Values)
			{
				// Each input source becomes a routing destination of its own, matching the input
				// names given to the server above.
				routingBase.RegisterRoutingDest(source);
			}
		}

		/// <summary>
		/// Creates a processing block for every signal switcher regular.
		/// </summary>
		public static void DeleteDisk()
		{
			// The new block is not kept by this method. It works through what its constructor
			// registers: the stored functions, the IO registry range and the routing destinations.
			foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSignalSwitcher))
			{
				new NodeStream(regular);
			}
		}

		/// <summary>
		/// Function for tell if input A or B is in use.
		/// False = A and true = B.
		/// </summary>
		public VectorToken InputBFn => inputBFunction;

		/// <summary>
		/// Gets the current SignalSwitcherSource
		/// </summary>
		private ReferenceStack CurrentSource =>
			InputBFn.CurrentBoolValue.BoolValue
				? inputSources[SignalSwitcherInputType.InputB]
				: inputSources[SignalSwitcherInputType.InputA];

		/// <summary>
		/// Called when the current input changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSlotChanged(object sender, DspSlotEventArgs e)
		{
			// A slot change on the unselected input does not reach the output. Only a change on
			// the selected one is copied, and that work runs off the event-raising thread.
			if (sender is ReferenceStack && sender == CurrentSource)
			{
				Task.Run(
					() => OnSlotChangedInCurrentInputTask(e.Leg));
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. Any exception is traced rather than lost, and the debug
		/// name is cleared in finally, even on failure.
		/// </summary>
		private void OnSlotChangedInCurrentInputTask(int leg)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SignalSwitcherProcessingBlock.OnSlotChangedInCurrentInputTask");
				UncheckQueue(leg);
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, $"SignalSwitcherProcessingBlock.OnSlotChangedInCurrentInputTask: Got exception: {ex}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			
		}

		/// <summary>
		/// Copies routes from the selected input to the output. With a leg, only that leg is
		/// copied: leg 5 gives legNo 5, so the loop runs i = 5 once. With null, the loop covers
		/// legs 0 to 63.
		/// </summary>
		public void UncheckQueue(int? leg = null)
		{
			int legNo = leg ?? valuesList - 1;

			// The selected source is read once, so every leg in one pass comes from the same input
			// even if A/B flips during the loop.
			ReferenceStack source = CurrentSource;

			for (int i = leg ?? 0; i <= legNo; i++)
			{
				output.DisableAspect(i, source.DisconnectCondition(i));
			}
		}
			
		/// <summary>
		/// Called when a change in AMU/Automap has updated the mirror that we
		/// are linked to.
		/// </summary>
		public void CloneMemory()
		{
			// Reads the current leg count and pushes it to both inputs and the output, so all
			// three agree on how many legs are live.
			int numLegsInUse = legsFunction.CurrentIntValue;
		
			// Set all the inputs
			foreach (ReferenceStack sig in inputSources.Values)
			{
				sig.OpenSolution(numLegsInUse);
			}

			// Set the output
			output.OpenSolution(numLegsInUse);
		}

		/// <summary>
		/// Shares one static empty array, so no slave servers are ever reported.
		/// </summary>
		public IEnumerable<RoutedDomainNamesServer> Slaves => noSlaves;

		/// <summary>
		/// Builds a function id for a newly created sub function
		/// </summary>
		/// <param name="functionName">Base function name</param>
		/// <param name="index">Index for the new function</param>
		/// <returns></returns>
		public FunctionId BuildFunctionId(string functionName, int index)
		{
			// Combines the given name and index with this block's own regularity and regular, so
			// sub-function ids differ between blocks.
			return new FunctionId(functionName,
							                Regularity,
							                Regular,
							                index);
		}

		/// <summary>
		/// A single trace source shared by every block. It carries the exceptions caught in the
		/// slot-change task.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SignalSwitcherProcessingBlock");
	}

	/// <summary>
	/// Creates up to 64 legs of routing for the target domain.
	/// </summary>
	internal class LineTree : ILabelsFormat, IHasLegs
	{
		/// <summary>
		/// Starts at 0, so OpenSolution(0) on a fresh object neither raises NumLegsChanged nor
		/// touches the table.
		/// </summary>
		private int numLegsInUse;
		/// <summary>
		/// One route per leg, indexed 0 to 63.
		/// </summary>
		protected readonly int[] outputHeader = new int[64];

		public LineTree()
		{
			// Every leg starts as silence until a route is set.
			for (int i = 0; i < outputHeader.Length; i++)
			{
				outputHeader[i] = FixedRoutes.SILENCE;
			}
		}

		/// <summary>
		/// Label formatting
		/// </summary>
		static readonly string[] legLabels = (from i in Enumerable.Range(1, 64) select i.ToString()).ToArray();

		public string FormatLabel => string.Empty;

		/// <summary>
		/// Both label properties return the same shared array "1" to "64", so leg i shows as i + 1.
		/// </summary>
		public string[] ComponentLabels => legLabels;

		public string[] ComponentFullLabels => legLabels;

		public ILabelsFormat FormatLabeller => this;

		public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;	
		
		/// <summary>
		/// Returns the route stored for the leg. A leg outside 0 to 63 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public int DisconnectCondition(int leg)
		{
			return outputHeader[leg];
		}

		public void OpenSolution(int numLegs)
		{
			// Acts only when the count changes. Listeners are told before the unused legs are
			// silenced: dropping from 8 to 4 raises the event and then sets legs 4 to 63 to
			// silence.
			if (numLegsInUse != numLegs)
			{
				numLegsInUse = numLegs;

				if (NumLegsChanged != null)
				{
					NumLegsChanged(this, new LegsConfigChangeEventArgs(numLegsInUse, LegsConfigChangeStyle.Rebuilt));
				}

				for (int i = numLegsInUse; i < outputHeader.Length; i++)
				{
					outputHeader[i] = FixedRoutes.SILENCE;
				}
			}
		}

		/// <summary>
		/// Reports the count last set through OpenSolution, which is 0 before any call.
		/// </summary>
		public int NumLegs()
		{
			return numLegsInUse;
		}
	}

	/// <summary>
	/// Switch between additive or standard solo mode
	/// </summary>
	internal class MenuItemSerializer : BoolGenericFunction
	{
		/// <summary>
		/// The switch starts off (false).
		/// </summary>
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
		private static readonly string[] channelSuffixes = { " A", " B" };

		public MenuItemSerializer(string name, AssignerRegularity regularity, int regular, int index)
			: base(defaultValue)
		{
			// The long label gets " A" for regular 1 and " B" for regular 2, giving "Additive Solo
			// A". Other regulars get no suffix. The value is stored in the showfile as a Solo item
			// and is not grouped.
			SetFunctions(
				new SwitchGenericAssignerFunction(name, regularity, regular, index,
														new[]
															{
																"Add", "Additive Solo" + ((regular >= 1 && regular <= 2) ? channelSuffixes[regular - 1] : "")
															}, 
														this),
					new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo),
					new NoGenericGrouping(this));
		}

		/// <summary>
		/// Hardware is not driven here. The new value is only traced at verbose level.
		/// </summary>
		protected override void UpdateHardware()
		{
			OptionsEventArgs.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AdditiveSoloModeFunction: Update Hardware called with value {0}", CurrentBoolValue.BoolValue);
		}
	}

	/// <summary>
	/// Each member returns a fixed default (false or null) or does nothing, whatever arguments it
	/// gets.
	/// </summary>
	internal abstract class SolutionQueue : TeltanexHelper
	{
		protected SolutionQueue()
		{
		}

		public bool OrderDeployment(AssignerRegularity regularity, int regular)
		{
			return false;
		}

		public int? QuoteConfig()
		{
			return null;
		}

		public FormatComponent CleanEditor => null;

		public void AllocateBuilder()
		{
		}

		public IPannerGains NavigateMemory()
		{
			return null;
		}
	}

	/// <summary>
	/// Function for controllng whether a solo/mute button is enabled or not.
	/// </summary>
	internal class TemplateEventArgs : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs activeValue = BoolValueEventArgs.True;
		private static readonly BoolValueEventArgs inactiveValue = BoolValueEventArgs.False;
		/// <summary>
		/// The flag starts inactive, but PublishDisk in the constructor replaces it at once.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValue = inactiveValue;

		private readonly OptionsEventArgs soloFunctions;

		public TemplateEventArgs(string name, AssignerRegularity regularity, int regular, int index, OptionsEventArgs soloFunctions)
			: base(defaultValue)
		{
			this.soloFunctions = soloFunctions;

			// Three labels of increasing length for one switch. The function is not stored and
			// uses master/slave bool grouping.
			SwitchGenericAssignerFunction assigner = new SwitchGenericAssignerFunction(name, regularity, regular, index,
							  new[]
									{
										"Actv", "Active", "Solo Active"
									}, this);

			// Create the soloChan mode parameters
			SetFunctions(assigner,
			             new NoGenericStorage(this),
			             new BoolRelativeMasterSlaveGenericGrouping(this));

			((AssignerFunction)assigner).SetInputValidity(InputValidity.InputInvalid, true);

			// Must run after SetFunctions so the first value reflects the current solo-function
			// state.
			PublishDisk();
		}

		protected override void UpdateHardware()
		{
		}

		/// <summary>
		/// Sets active when soloFunctions.GenerateDeployment is true, otherwise inactive. The value
		/// does not follow that property by itself, so callers must invoke this again when it
		/// changes.
		/// </summary>
		public void PublishDisk()
		{
			SetValue(soloFunctions.GenerateDeployment ? activeValue : inactiveValue);
		}
	}

	/// <summary>
	/// Accessor class for the soloMode, soloGain and soloMute functions.
	/// </summary>
	internal class XmlFileInfo : OptionsEventArgs
	{
		private readonly ResourceHelper soloGainFunction;
		private readonly TreeNodeList soloMuteFunction;
		private static readonly RealValueEventArgs zeroGain = new RealValueEventArgs(0.0);

		/// <summary>
		/// The solo gain, or 0.0 whenever solo mute is on.
		/// </summary>
		public double DisconnectFile
		{
			get
			{
				if (!soloMuteFunction.CurrentBoolValue.BoolValue)
				{
					return soloGainFunction.TestDrive;
				}

				return 0.0;
			}
		}

		/// <summary>
		/// Every constructed instance, so a path change can be passed to all of them from static
		/// code.
		/// </summary>
		private static readonly List<XmlFileInfo> instances;
		private readonly Dictionary<int, TemplateSerializer> soloChannels;

		static XmlFileInfo()
		{
			instances = new List<XmlFileInfo>();

			// Path subscriptions are deferred until the PerSoloBus regularity exists, because its
			// solo paths cannot be looked up before then.
			DiskLoader.IncreaseProject.CallWhenRegularityCreated(
                AssignerRegularity.PerSoloBus, OnRegularityCreated);
		}

		/// <summary>
		/// Hooks valuesSet on every solo path that can be found when the regularity is created.
		/// </summary>
		private static void OnRegularityCreated(
			AssignerRegularity regularity)
		{
			foreach (PathFormatter path in GetPaths(null))
			{
				path.valuesSet += OnPathValuesSet;
			}
		}

		private static void OnPathValuesSet(
			PathFormatter changedPath)
		{
			// A set, so a format shared by several paths is published once.
			HashSet<Format> formats = new HashSet<Format>();

			foreach (PathFormatter path in GetPaths(null))
			{
			    Format t = path.SearchDatabase();

				if (t != null)
				{
					formats.Add(t);
				}
			}

		    // The format list is published before the instances are notified, so each instance
		    // sees the new set when DisposeClient runs.
		    OptionsEventArgs.ViewAddin = formats.ToArray<Format>();
			
			foreach (XmlFileInfo instance in instances)
			{
				instance.DisposeClient(null, changedPath);
			}

			OptionsEventArgs.ClearPath();
		}

		/// <summary>
		/// Publishes the path for one solo regular and then raises timerDisposed. If no path
		/// exists, it traces an error and raises nothing.
		/// </summary>
		public void RegisterOptions(int regular)
		{
			// this basically handles whenever the external 
			// mute / solo state changes
			PathFormatter fmtPath = GetPath(regular);
			if (fmtPath != null)
			{
				PublishPlugin(null, fmtPath);

				SaveDatabase();
			}
			else
			{
				OptionsEventArgs.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error,
					0,
					"Failed to find solo chan PathFormatter for regular {0}", 
					regular
					);
			}
		}

		public event EventHandler timerDisposed;
		
		protected void SaveDatabase()
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null call.
			EventHandler d = timerDisposed;

			if (d != null)
				d(this, EventArgs.Empty);
		}

		/// <summary>
		/// A change in output position can change which invokers a path holds, so they are
		/// refreshed.
		/// </summary>
		private void OnOutputPositionChanged(object sender, EventArgs e)
		{
			UpdateBookmarkInvokers();
		}

		/// <summary>
		/// Returns CleanAspect for the solo channel. An unknown channel is traced as an error and
		/// returns false.
		/// </summary>
		public bool CloseDatabase(int soloChannel)
		{
			bool result = false;
			TemplateSerializer value;

			if (soloChannels.TryGetValue(soloChannel, out value))
			{
				result = value.CleanAspect;
			}
			else
			{
				OptionsEventArgs.nameToken.TraceEvent(
					System.Diagnostics.TraceEventType.Error, 0,
					"BusFeedingSoloChan called with unknown SoloChannel {0}",
					soloChannel
					);
			}


			return result;
		}


		public XmlFileInfo(AssignerRegularity regularity, int regular)
			: base(regularity, regular, true, true)
		{
			soloChannels = new Dictionary<int, TemplateSerializer>();

            StoreFunction(soloGainFunction = new ResourceHelper("SoloGain", regularity,
                regular, 0, this));

            // The 0dB button resets solo gain through ResetSoloGain.
            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("SoloGain0dB", regularity,
                regular, 0, StandardLegends.ZeroGainLegends, ResetSoloGain, LedStatus.On, LedStatus.Off,
                LedColourType.NotSet));

            StoreFunction(soloMuteFunction = new TreeNodeList("SoloMute", regularity,
                regular, 0, this), LedColourType.Red);

			const int index = 0;
			// Adds one solo channel for each PerSoloBus regular from Min to Max inclusive.
			// CloseDatabase and BuildBuilder look channels up here.
			for (int soloRegular = AssignerRegularityHelper.Min(AssignerRegularity.PerSoloBus); soloRegular <= AssignerRegularityHelper.Max(AssignerRegularity.PerSoloBus); soloRegular++)
			{
				soloChannels.Add(soloRegular, new TemplateSerializer(soloRegular, this));
			}

            PathMainSoloFeedPoint defaultMode = PathMainSoloFeedPoint.PreFader;

			// Regular 1 defaults to PostAll; every other regular defaults to PreFader.
			if (regular == 1)
			{
                defaultMode =
					PathMainSoloFeedPoint.PostAll;
			}

		    // Must exist before the switches below, because each switch is built from its assigner
		    // id.
		    DefaultPathSoloMainFeedPointFunction = new StubList("DefaultMainSoloFeed", regularity, regular, index, defaultMode);
			StoreFunction(DefaultPathSoloMainFeedPointFunction);

			// Add switches
			new EnumToSwitch<PathMainSoloFeedPoint>(
				DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedNone",
                new[] { "None" }, PathMainSoloFeedPoint.NoFeed);

            new EnumToSwitch<PathMainSoloFeedPoint>(
                DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPreFader",
                new[] { "PreF", "Pre Fader" }, PathMainSoloFeedPoint.PreFader);

            new EnumToSwitch<PathMainSoloFeedPoint>(
                DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPostAll",
                new[] { "PstA", "Post All" }, PathMainSoloFeedPoint.PostAll);

            // This switch is given both PreFader and PostAll as values, with its LED On mapped to
            // PostAll.
            new EnumToSwitch<PathMainSoloFeedPoint>(
                DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedTogglePostAll",
                new[] { "TgPA", "Toggle Post All" },
                new List<PathMainSoloFeedPoint>
				{
                    PathMainSoloFeedPoint.PreFader, PathMainSoloFeedPoint.PostAll
				}, 
				new Dictionary<PathMainSoloFeedPoint, LedValueEventArgs>
				{
                    {PathMainSoloFeedPoint.PostAll, LedValueEventArgs.On}
				});

            // Joining the instance list lets static path notifications reach this object.
            // Subscribing to outputPosition keeps the invokers current.
            instances.Add(this);
		    outputPosition += OnOutputPositionChanged;
            BookmarkInvoker.ExitDockingPane(this);
		}

		public StubList DefaultPathSoloMainFeedPointFunction { get; private set; }

	    /// <summary>
	    /// Collects, from every solo path, each item whose Item1 is a BookmarkInvoker, skips the
	    /// rest, and asks each invoker to replace its options.
	    /// </summary>
	    private void UpdateBookmarkInvokers()
		{
			foreach (BookmarkInvoker invoker in
				from path in GetPaths(null)
				from pcf in DetachCommand(path)
				select pcf.Item1 as BookmarkInvoker into pic
				where pic != null
				select pic)
			{
				invoker.ReplaceOptions();
			}
		}

		/// <summary>
		/// The base publish runs first, so the invokers are refreshed against the newly published
		/// state.
		/// </summary>
		public override void PublishPlugin(TeltanexHelper source = null, PathFormatter path = null)
		{
			base.PublishPlugin(source, path);

			UpdateBookmarkInvokers();
		}

		protected override IEnumerable<PathFormatter> PublishQueue()
		{
			return GetPaths(null);
		}

		/// <summary>
		/// Can return null when no path exists for the regular. GetPaths drops those.
		/// </summary>
		private static PathFormatter GetPath(int regular)
		{
			return DiskLoader.IncreaseProject.ConnectPath(
				AssignerRegularity.PerSoloBus, regular);
		}

		/// <summary>
		/// Null means all PerSoloBus regulars: Min, counting up NumRegulars of them. A value such
		/// as 3 gives just {3}. The result is lazy, so paths are looked up only when it is
		/// enumerated.
		/// </summary>
		private static IEnumerable<PathFormatter> GetPaths(int? regular)
		{
			IEnumerable<int> regulars;
			if (!regular.HasValue)
			{
				regulars =
					Enumerable.Range(AssignerRegularityHelper.Min(AssignerRegularity.PerSoloBus),
					                 AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerSoloBus));
			}
			else
			{
				var validRegulars = new[] { regular.Value };
				regulars = validRegulars;
			}

		    return
                regulars.
                    Select(GetPath).
                    Where(itfp => itfp != null);
		}

		/// <summary>
		/// Gain passes only when solo is not muted and the path's solo channel has CleanAspect. It
		/// is then scaled by the base value: gain 0.5 and base 0.8 give 0.4, while muted gives 0. A
		/// path whose IncreaseServer has no channel throws KeyNotFoundException.
		/// </summary>
		protected override double BuildBuilder(PathFormatter path)
		{
			double value = 0;

			if (!soloMuteFunction.CurrentBoolValue.BoolValue && soloChannels[path.IncreaseServer].CleanAspect)
			{
				value = soloGainFunction.TestDrive;
			}

			value *= base.BuildBuilder(path);

			return value;
		}

		/// <summary>
		/// Sets the solo gain function to the shared value 0.0.
		/// </summary>
		private void ResetSoloGain()
		{
			soloGainFunction.SetValue(zeroGain);
		}
	}
}
