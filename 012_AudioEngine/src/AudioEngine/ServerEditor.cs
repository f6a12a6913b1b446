/*
 * Declares an abstract holder for stereo monitoring options and a three-input phase scope command.
 * ServerEditor keeps four flags and two leg choices, each with a getter that reads without locking
 * and a setter that stores under the categoryID lock and forwards the value under one of six ids
 * fixed at construction. EditorEventArgs follows the CommandAttribute pattern: its constructor
 * wires descriptors and calls DisposeSymbol, HideNetwork packs the state under id 4800, and
 * AddView reports every setting. SearchReference sets a validated pair of indices.
 */
namespace AudioEngine
{
	#region Command Base

	public abstract class ServerEditor : PathLayout, MenuItemAttribute
	{
		#region Members

		private bool sessionInitialized;
		private bool sessionBorder;

		/// <summary>
		/// Raw storage for the two StereoMonitoringLegChoice properties, cast to and from the enum.
		/// </summary>
		private uint activeMonitor;
		private uint manualList;

		private bool capabilityHeader;

		private readonly int outputDisposed;
		private readonly int categoryInitialized;
		private readonly int defaultNames;
		private readonly int propStoreReference;
		private readonly int captionBuilder;
		private readonly int defaultsBorder;
		private bool nextHeader;

		#endregion

		#region Constructor

		/// <summary>
		/// Only stores the six ids and does not call DisposeSymbol, so until that runs the flags
		/// are false and both leg choices hold 0.
		/// </summary>
		protected ServerEditor(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl, int userDataID, 
			int categoryID, int keywordsCount, int queryCache)
			: base(urlList, cancelInitialized)
		{
			outputDisposed = parentVersion;
			categoryInitialized = childUrl;
			defaultNames = userDataID;
			propStoreReference = categoryID;
			captionBuilder = keywordsCount;
			defaultsBorder = queryCache;
		}

		#endregion

		#region Overrides

		public override void DisposeSymbol()
		{
			nextHeader = false;
			sessionInitialized = false;
			sessionBorder = false;
			// Both leg choices default to the enum value numbered 2.
			activeMonitor = 2;
			manualList = 2;
			capabilityHeader = false;
		}

		#endregion

		#region Properties

		public bool FindToolbar
		{
			get { return sessionInitialized; }
			set { lock(categoryID) { sessionInitialized = value; DisposeToolbar(outputDisposed, sessionInitialized); } }
		}

		public bool ViewSolution
		{
			get { return sessionBorder; }
			set { lock (categoryID) { sessionBorder = value; DisposeToolbar(categoryInitialized, sessionBorder); } }
		}

		public bool OrderAction
		{
			get { return nextHeader; }
			set { lock (categoryID) { nextHeader = value; DisposeToolbar(defaultNames, nextHeader); } }
		}

		public PRIRORA.NetworkTypes.StereoMonitoringLegChoice ChangeDeployment
		{
			get { return (PRIRORA.NetworkTypes.StereoMonitoringLegChoice)activeMonitor; }
			// Sent as the raw uint through DisableCommand rather than DisposeToolbar.
			set { lock (categoryID) { activeMonitor = (uint)value; DisableCommand(propStoreReference, activeMonitor); } }
		}

		public PRIRORA.NetworkTypes.StereoMonitoringLegChoice ResolveStore
		{
			get { return (PRIRORA.NetworkTypes.StereoMonitoringLegChoice)manualList; }
			set { lock (categoryID) { manualList = (uint)value; DisableCommand(captionBuilder, manualList); } }
		}

		public bool DeployDomain
		{
			get { return capabilityHeader; }
			set { lock (categoryID) { capabilityHeader = value; DisposeToolbar(defaultsBorder, capabilityHeader); } }
		}

		#endregion
	}

	#endregion

	#region Processors.Command

	public class EditorEventArgs : CommandAttribute
	{
		#region Constants

		/// <summary>
		/// Input count; it sizes the route and invert arrays and bounds every per-input loop.
		/// </summary>
		public const int firstLog = 3;

		#endregion

		#region Fields

		/// <summary>
		/// Pair of indices sent by SearchReference and reported as phase legs; it defaults to 0 and
		/// 1.
		/// </summary>
		private readonly int[] valuesHandle = new int[2];

		#endregion

		#region Constructor

		public EditorEventArgs(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, DetachStore(cancelInitialized), firstLog,
				  MemoryCollection.sessionEnabled, 4808, 4806, 
				  4804, 4810, 4812, 4822, 4814,
				  4820, 4816)
		{
			userDataInitialized = new int[firstLog];
			variableInstance = new bool[firstLog];

			/// Construct JelCommand members
			reasonHandle = new System.Collections.Generic.List<MemoryQueue>();
			for(int indexValue = 0; indexValue < firstLog; ++indexValue)
			{
				// Three inputs give six consecutive slots per instance: cancelInitialized 2 yields
				// slots 12 to 17, with input 1 taking 14 and 15.
				int subIndex = 2*((cancelInitialized*firstLog)+indexValue);
				reasonHandle.Add(new MemoryQueue
				{
					urlList = new ContextProvider(21, subIndex),
					cancelInitialized = new ContextProvider(21, subIndex + 1)
				});
			}

			/// Construct JelCommandIn members
			propStoreCache = new System.Collections.Generic.List<PartitionStream>()
			{
				new PartitionStream(24, cancelInitialized, firstLog)
			};

			DisposeSymbol();
		}

		/// <summary>
		/// Builds the two descriptors for the base constructor, type 23 first and type 22 second,
		/// keyed by the instance number.
		/// </summary>
		private static System.Collections.Generic.List<ContextProvider> DetachStore(int urlList)
		{
			System.Collections.Generic.List<ContextProvider> reasonHandle = new System.Collections.Generic.List<ContextProvider>();
			reasonHandle.Add(new ContextProvider(23, urlList));
			reasonHandle.Add(new ContextProvider(22, urlList));
			return reasonHandle;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Resets the per-input arrays along with the scalars, and restores the leg pair to 0 and
		/// 1.
		/// </summary>
		public sealed override void DisposeSymbol()
		{
			for (int index = 0; index < userDataInitialized.Length; ++index)
			{
				userDataInitialized[index] = MemoryCollection.cancelInitialized;
				variableInstance[index] = false;
			}
			containerCollection = false;
			timerInitialized = colorDisposed;
			nextOutput = 0;
			previousLock = 0f;
			queryEnabled = 1f;

			valuesHandle[0] = 0;
			valuesHandle[1] = 1;
		}

		public override void HideNetwork(BuilderOptions urlList)
		{
			lock (categoryID)
			{
				// Writes the used flag, the three routes, the scalars, the three invert flags and
				// then the two leg indices, in that fixed order.
				ConfigQueue loadQueue = ConfigQueue.UnregisterEditor(4800, 128);
				loadQueue.DisconnectDialog(SaveDialog);
				loadQueue.QuoteOptions(userDataID);
				for (int index = 0; index < firstLog; ++index)
				{
					loadQueue.DisconnectDialog(userDataInitialized[index]);
				}
				loadQueue.QuoteOptions(containerCollection);
				loadQueue.ExtractBuilder(timerInitialized);
				loadQueue.RebuildImage(nextOutput);
				loadQueue.CheckMenuItem(previousLock);
				loadQueue.CheckMenuItem(queryEnabled);
				for (int index = 0; index < firstLog; ++index)
				{
					loadQueue.QuoteOptions(variableInstance[index]);
				}
				loadQueue.DisconnectDialog(valuesHandle[0]);
				loadQueue.DisconnectDialog(valuesHandle[1]);
				urlList.DeleteToolbox(loadQueue, false);
			}
		}

		#endregion

		#region Properties

		public void SearchReference(int urlList, int cancelInitialized)
		{
			// Both indices must lie in 0 to 2; otherwise the call returns without changing
			// anything, so (2, 0) is applied while (3, 1) is ignored.
			if (urlList < 0 || urlList >= firstLog || cancelInitialized < 0 || cancelInitialized >= firstLog) return;
			lock (categoryID)
			{
				valuesHandle[0] = urlList;
				valuesHandle[1] = cancelInitialized;
				// The whole array goes out under id 4818 while the lock is held, so both indices
				// change together.
				NavigateProject(4818, valuesHandle);
			}
		}

		#endregion

		#region Methods

		public override bool AddView(EditorConverter urlList)
		{
			// Chained with &&: once a report fails, the rest are skipped and false is returned;
			// the leg pair is reported last under 4819.
			bool accumulator = DisableAddin(urlList, 4803, "Jellyfish Phase Scope used", userDataID);

			/// For each input:
			for (int indexValue = 0; indexValue < firstLog; indexValue++)
			{
				accumulator = accumulator && CopyConnection(urlList, 4809,
					"Jellyfish Phase Scope input route", indexValue, indexValue, userDataInitialized[indexValue]);
				accumulator = accumulator && CopyNode(urlList, 4817,
					"Jellyfish phase scope phase invert", indexValue, indexValue, variableInstance[indexValue]);
			}

			accumulator = accumulator && DisableAddin(urlList, 4807,
				"Jellyfish Phase Scope in state", containerCollection);
			accumulator = accumulator && AddAssistant(urlList, 4805,
				"Jellyfish Phase Scope sample rate", timerInitialized);
			accumulator = accumulator && QuoteAspect(urlList, 4811,
				"Jellyfish Phase Scope meter type", nextOutput);
			accumulator = accumulator && QuoteStub(urlList, 4813,
				"Jellyfish Phase Scope peak hold time", previousLock);
			accumulator = accumulator && QuoteStub(urlList, 4815,
				"Jellyfish Phase Scope leq time", queryEnabled);
			accumulator = accumulator && TestDatabase(urlList, 4819,
				"Jellyfish Phase Scope phase legs", valuesHandle);

			return accumulator;
		}

		#endregion
	}

	#endregion
}
