/*
 * Builds the monitor-section routing model around one OutlineTable. BatchBuildComponent creates
 * the ImageProvider sources and JoinEditor creates the DialogProvider destinations, which include
 * a MenuContext for each of 24 inputs on each of 2 externals. The constructor joins both sets into
 * AllRoutableComponents, and FormatAssistant registers them as one AudioSlotIORange in
 * LocalAudioIORegistry. It then builds a SelectionDesigner label for each external input and hooks
 * both externals' destination selectors. The call order is required: the labeller loop and
 * FormatAssistant read propStoreList, valuesPosition and firstPath, so both builders must run
 * first. Every public external and input number is 1-based.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.IOSubHost.Drivers;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsPlatformLib;

namespace AudioServer
{
	internal class ClientList
	{
		public const int SourceInputCountMax = 24;
		public const int ExternalCountMax = 2;

		private readonly AssignerRegularity dcmState;
		private readonly int overallInputChannelCount;

		private IEnumerable<ImageProvider> valuesPosition;
		private IEnumerable<DialogProvider> firstPath;

		private readonly IEnumerable<GroupInfo> timerDisposed;

		private readonly PathAttribute rootCategory;

		private bool nameCount;

		private readonly OutlineTable currentCaption;
		/// <summary>
		/// Indexed by external number minus one; JoinEditor fills each entry with a 24-element
		/// array.
		/// </summary>
		private readonly MenuContext[][] propStoreList = new MenuContext[ExternalCountMax][];
		private readonly SelectionDesigner[][] lastUrl = new SelectionDesigner[ExternalCountMax][];

		public ClientList(AssignerRegularity dcmState, int overallInputChannelCount, DomainStack domainStack, bool namecount)
		{
			this.dcmState = dcmState;
			this.overallInputChannelCount = overallInputChannelCount;

			currentCaption = new OutlineTable(
				dcmState,
				overallInputChannelCount,
				AutoSection.All,
				this,
				domainStack,
				namecount);

			// The nameCount field is still false here, so the assigner function starts disabled;
			// the namecount parameter only goes to OutlineTable and the DisposeDirectory call.
			InsertFunction();
			BatchBuildComponent();
			JoinEditor();
			// Concat is deferred, so the combined sequence is built from the two sequences already
			// assigned by the calls above.
			timerDisposed = valuesPosition.Concat<GroupInfo>(firstPath);

			FormatAssistant();

			var rsbmpa = new PackageContext(dcmState, overallInputChannelCount, AutoSection.All, this);

			if (namecount)
				rsbmpa.DisposeDirectory();

			rootCategory = new PathAttribute(this);

			var rsrlLookupSearch = new Dictionary<IDspDest, RoutedSourceNameLabeller>[ExternalCountMax];
			for (var externalIndex = 1; externalIndex <= ExternalCountMax; externalIndex++)
			{
				rsrlLookupSearch[externalIndex - 1] = new Dictionary<IDspDest, RoutedSourceNameLabeller>();
				lastUrl[externalIndex - 1] = new SelectionDesigner[SourceInputCountMax];
				var ri = 0;
				// For example, external 2 gives "MonitorSectionExternal2SourceNameLabel".
				var dnd = "MonitorSectionExternal" + externalIndex + "SourceNameLabel";
				// Walks the 24 MenuContexts JoinEditor created for this external, so ri runs 0 to
				// 23 and matches the size of lastUrl.
				foreach (var dv in propStoreList[externalIndex - 1])
				{
					rsrlLookupSearch[externalIndex - 1][dv] = dv.CheckGroup();

					lastUrl[externalIndex - 1][ri] = new SelectionDesigner(
						dnd,
						dcmState,
						overallInputChannelCount,
						ri,
						rsrlLookupSearch[externalIndex - 1][dv],
						currentCaption,
						externalIndex);
					ri++;
				}
			}

			// External 1's lookup is used with DisposeBitmap and external 2's with FindDatabase.
			MultiDspRoutePointSwitching.AdaptDestSelectorFunction(currentCaption.DisposeBitmap, rsrlLookupSearch[0], 1);
			MultiDspRoutePointSwitching.AdaptDestSelectorFunction(currentCaption.FindDatabase, rsrlLookupSearch[1], 1);

			currentCaption.TestConnection();
		}

		public AssignerRegularity Regularity => dcmState;

		public int Regular => overallInputChannelCount;

		public IEnumerable<GroupInfo> AllRoutableComponents => timerDisposed;

		public PathAttribute Formatter => rootCategory;

		/// <summary>
		/// Setting the same value does nothing; a change reapplies the enable state and then raises
		/// logCache.
		/// </summary>
		public bool UnregisterXmlFile
		{
			get => nameCount;

			set
			{
				if (nameCount == value)
					return;
				nameCount = value;
				InsertFunction();
				logCache?.Invoke();
			}
		}

		public event Action logCache;
		/// <summary>
		/// Not range-checked: any value other than 1 or 2 indexes outside the array.
		/// </summary>
		public MenuContext[] IncreaseDeployment(int hostRelative) => propStoreList[hostRelative - 1];
		public OutlineTable RegisterAssistant => currentCaption;

		/// <summary>
		/// For example, Regular 10 with Regularity.Min() 3 gives 10 - 3 + 1 = 8.
		/// </summary>
		public int CleanProcess => Regular - Regularity.Min() + 1;

		/// <summary>
		/// Used as the SlotName of the registered IO range.
		/// </summary>
		public string CloseProject => CleanProcess.ToString();

		/// <summary>
		/// Out-of-range numbers trigger an assert and return without acting.
		/// </summary>
		public void NavigateDomain(int hostRelative, int inputChannel)
		{
			if (inputChannel < 1 || inputChannel > SourceInputCountMax)
			{
				PriroraAssert.Assert(false, $"sourceInputNum={inputChannel} out of range");
				return;
			}
			if (hostRelative < 1 || hostRelative > ExternalCountMax)
			{
				PriroraAssert.Assert(false, $"externalNum={hostRelative} out of range");
				return;
			}

			propStoreList[hostRelative - 1][inputChannel - 1]?.PrintProject();
		}

		/// <summary>
		/// Prefers the text of the SelectionDesigner labeller and falls back to the MenuContext's
		/// ResolveClient, or an empty string when that external has no array. The numbers are not
		/// range-checked.
		/// </summary>
		public string RebuildPartition(int hostRelative, int inputChannel)
		{
			var routedSourceNameLabeller = lastUrl[hostRelative - 1]?[inputChannel - 1];
			if (routedSourceNameLabeller != null)
				return routedSourceNameLabeller.QuoteCommand();

			var sourceInput = propStoreList[hostRelative - 1];
			return sourceInput == null ? string.Empty : sourceInput[inputChannel - 1].ResolveClient();
		}

		/// <summary>
		/// Index values are consecutive from 1: main output 1, main input 2, loader and resolver 1
		/// get 3 and 4, MemoryConverter 5, StubLoaders 6 and 7, loader and resolver 2 get 8 and 9.
		/// The resulting sequence groups loaders before resolvers, so its order is not the Index
		/// order.
		/// </summary>
		private void BatchBuildComponent()
		{
			var fromIndex = 1;
			var mainOutput = new SelectionList(currentCaption) {Index = fromIndex++};
			var mainInput = new StreamEditor(currentCaption) {Index = fromIndex++};

			var mainInputSource = new Dictionary<int, ImageProvider>();
			var mainInputResolve = new Dictionary<int, ImageProvider>();

			mainInputSource[1] = new ActionLoader(1, currentCaption) {Index = fromIndex++};
			mainInputResolve[1] =
				new ActionResolver(1, currentCaption) {Index = fromIndex++};

			var graphicsResourceProvider = new MemoryConverter(currentCaption){Index = fromIndex++};

			var externalInputSources = new Dictionary<int, ImageProvider>();
			for (var externalHostRelative = 1; externalHostRelative <= ExternalCountMax; externalHostRelative++)
				externalInputSources[externalHostRelative] = new StubLoader(externalHostRelative, currentCaption) {Index = fromIndex++};

			mainInputSource[2] = new ActionLoader(2, currentCaption) {Index = fromIndex++};
			mainInputResolve[2] = new ActionResolver(2, currentCaption) {Index = fromIndex};

			valuesPosition = new SelectionList[] { mainOutput }.Concat<ImageProvider>(new StreamEditor[] { mainInput }).Concat(mainInputSource.Values).Concat(mainInputResolve.Values).Concat(new[] { graphicsResourceProvider }).Concat(externalInputSources.Values);
		}

		/// <summary>
		/// Numbering starts at 1 for the group, external 1's inputs take 2 to 25, external 2's take
		/// 26 to 49, and the six trailing destinations take 50 to 55.
		/// </summary>
		private void JoinEditor()
		{
			var idCounter = 1;
			var groupInfo = new GroupStream(currentCaption) {Index = idCounter++};

			for (var hostRelative = 1; hostRelative <= ExternalCountMax; hostRelative++)
			{
				propStoreList[hostRelative - 1] = new MenuContext[SourceInputCountMax];
				for (var inputChannel = 1; inputChannel <= SourceInputCountMax; inputChannel++)
					propStoreList[hostRelative - 1][inputChannel - 1] =
						new MenuContext(hostRelative, inputChannel, currentCaption) {Index = idCounter++};
			}

			var embeddedContainerItemContexts = new MenuConverter(currentCaption) { Index = idCounter++ };
			var treeNodeStore = new OutlineCollection(currentCaption) { Index = idCounter++ };
			var treeNodeProviders = new TreeNodeProvider(currentCaption) { Index = idCounter++ };
			var groupAndTextureMapDocument = new DeploymentStream(currentCaption) { Index = idCounter++ };
			var textureActiveDirectories = new DriveSerializer(currentCaption) { Index = idCounter++ };
			var toolCaptionStores = new ToolboxInvoker(currentCaption) { Index = idCounter };

			firstPath = new DialogProvider[] { groupInfo }.Concat(propStoreList[0]).Concat(propStoreList[1]).Concat(new[] { embeddedContainerItemContexts }).Concat(new[] { treeNodeStore }).Concat(new[] { treeNodeProviders }).Concat(new[] { groupAndTextureMapDocument }).Concat(new[] { textureActiveDirectories }).Concat(new[] { toolCaptionStores });
		}

		private void FormatAssistant()
		{
			var localAudioIorRegistry = LocalAudioIORegistry.Instance;

			var audioSlotIoRange = new AudioSlotIORange(((AssignerRegularity)63).ToSubHostId(), overallInputChannelCount)
			{
				SlotName = CloseProject,
				Dests = firstPath,
				Sources = valuesPosition
			};

			localAudioIorRegistry.Register(audioSlotIoRange);
		}

		private void InsertFunction()
		{
			// Enabled only while UnregisterXmlFile is true.
			currentCaption.SetAssignerFunctionEnableState(UnregisterXmlFile ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
		}
	}
}
