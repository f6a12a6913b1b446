/*
 * Provides an abstract delay command whose parameter ids come from the derived class, plus one
 * concrete delay with ids in the 1800 range. Each id pair is an OutlineLoader: its urlList half
 * labels a setting when AddView reports to an EditorConverter, and its cancelInitialized half
 * addresses that setting when a property setter pushes a new value. Settings are kept as doubles
 * and narrowed to float on every write. The setters and HideNetwork all lock categoryID, so a
 * packed snapshot and a single update cannot interleave.
 */
namespace AudioEngine
{
	#region Command Base

	/// <summary>
	/// base class for delay commands
	/// </summary>
	public abstract class SelectionScope : NodeService, MenuItemAttribute
	{
		#region Properties

		/// <summary>
		/// Sets the in-state flag and forwards it as a boolean under the update id of the pair
		/// given as categoryID.
		/// </summary>
		public bool FindToolbar { set { lock(categoryID) { containerCollection = value; DisposeToolbar(variableDisposed.cancelInitialized, containerCollection); }} }

		public double GenerateOutline { set { lock(categoryID) { windowToken = value; ReplaceRegistry(currentNode.cancelInitialized, (float)windowToken); } } }

		/// <summary>
		/// Pairs a report id (urlList) with an update id (cancelInitialized); ControlType passes an
		/// odd report id with the even id just below it.
		/// </summary>
		protected struct OutlineLoader
		{
			public int urlList;
			public int cancelInitialized;

			public OutlineLoader(int urlList, int cancelInitialized)
			{
				this.urlList = urlList;
				this.cancelInitialized = cancelInitialized;
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Id under which HideNetwork opens its ConfigQueue.
		/// </summary>
		private readonly int uriToken;
		private readonly OutlineLoader syncObjectAvailable;
		private readonly OutlineLoader variableDisposed;
		private readonly OutlineLoader optionsPosition;
		private readonly OutlineLoader currentNode;
		private readonly OutlineLoader syncObjectHeader;
		private readonly OutlineLoader rootGenerator;
		private readonly OutlineLoader captionToken;
		private readonly OutlineLoader nextLine;
		private readonly OutlineLoader parentColor;
		private readonly OutlineLoader keywordsDisposed;
		private readonly OutlineLoader windowInitialized;

		/// <summary>
		/// In-state flag, reported as inState and set through FindToolbar.
		/// </summary>
		private bool containerCollection;

		/// <summary>
		/// windowToken through childGenerator hold the eight values in the order HideNetwork writes
		/// them.
		/// </summary>
		private double windowToken;
		private double session;
		private double propStoreInitialized;
		private double versionHeader;
		private double currentSyncObject;
		private double managerHeader;
		private double parentLock;
		private double childGenerator;

		#endregion

		#region Constructor

		/// <summary>
		/// The parameter named containerCollection shadows the field of that name and is stored in
		/// syncObjectHeader; keywordsCount also supplies its update id to the base constructor.
		/// </summary>
		protected SelectionScope(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl,
			OutlineLoader userDataID, OutlineLoader categoryID, OutlineLoader keywordsCount, OutlineLoader queryCache,
			OutlineLoader containerCollection, OutlineLoader categoryEnabled, OutlineLoader lineList, OutlineLoader namesLength,
			OutlineLoader userDataInitialized, OutlineLoader variableCollection, OutlineLoader userDataCollection)
			: base(urlList, cancelInitialized, keywordsCount.cancelInitialized, parentVersion)
		{
			uriToken = childUrl;
			syncObjectAvailable = userDataID;
			variableDisposed = categoryID;
			optionsPosition = keywordsCount;
			currentNode = queryCache;
			syncObjectHeader = containerCollection;
			rootGenerator = categoryEnabled;
			captionToken = lineList;
			nextLine = namesLength;
			parentColor = userDataInitialized;
			keywordsDisposed = variableCollection;
			windowInitialized = userDataCollection;

			DisposeSymbol();
		}

		#endregion

		#region Overrides

		public sealed override void DisposeSymbol()
		{
			// The defaults are route MemoryCollection.cancelInitialized, bypassed, delayTime
			// 44100, the value reported as coeffLP at 1, and every other value at 0.
			userDataInitialized = MemoryCollection.cancelInitialized;
			containerCollection = false;
			windowToken = 0d;
			session = 44100;
			propStoreInitialized = 0d;
			versionHeader = 1d;
			currentSyncObject = 0d;
			managerHeader = 0d;
			parentLock = 0d;
			childGenerator = 0d;
		}

		public override void HideNetwork(BuilderOptions urlList)
		{
			lock (categoryID)
			{
				// Writes the route, used flag, in-state and all eight doubles narrowed to float in
				// a fixed order, then passes the queue to DeleteToolbox.
				ConfigQueue loadQueue = ConfigQueue.UnregisterEditor(uriToken, 128);
				loadQueue.DisconnectDialog(SaveDialog);
				loadQueue.DisconnectDialog(userDataInitialized);
				loadQueue.QuoteOptions(userDataID);
				loadQueue.QuoteOptions(containerCollection);
				loadQueue.CheckMenuItem((float)windowToken);
				loadQueue.CheckMenuItem((float)session);
				loadQueue.CheckMenuItem((float)propStoreInitialized);
				loadQueue.CheckMenuItem((float)versionHeader);
				loadQueue.CheckMenuItem((float)currentSyncObject);
				loadQueue.CheckMenuItem((float)managerHeader);
				loadQueue.CheckMenuItem((float)parentLock);
				loadQueue.CheckMenuItem((float)childGenerator);
				urlList.DeleteToolbox(loadQueue, false);
			}
		}

		#endregion

		#region Methods

		public double ChangeQueue
		{
			// Each setter below follows one pattern: store the double, then send it as a float
			// under its pair's update id, here the one reported as delayTime.
			set { lock (categoryID) { session = value; ReplaceRegistry(syncObjectHeader.cancelInitialized, (float)session); } }
		}

		public double ChangeResource
		{
			set
			{
				lock (categoryID)
				{
					propStoreInitialized = value;
					ReplaceRegistry(rootGenerator.cancelInitialized, (float)propStoreInitialized);
				}
			}
		}

		public double IncreaseDialog
		{
			set { lock (categoryID) { versionHeader = value; ReplaceRegistry(captionToken.cancelInitialized, (float)versionHeader); } }
		}

		public double SaveBuilder
		{
			set
			{
				lock (categoryID)
				{
					currentSyncObject = value;
					ReplaceRegistry(nextLine.cancelInitialized, (float)currentSyncObject);
				}
			}
		}

		public double RemoveAssistant
		{
			set { lock (categoryID) { managerHeader = value; ReplaceRegistry(parentColor.cancelInitialized, (float)managerHeader); } }
		}

		public double ReduceDatabase
		{
			set { lock (categoryID) { parentLock = value; ReplaceRegistry(keywordsDisposed.cancelInitialized, (float)parentLock); } }
		}

		public double EditAssembly
		{
			set
			{
				lock (categoryID)
				{
					childGenerator = value;
					ReplaceRegistry(windowInitialized.cancelInitialized, (float)childGenerator);
				}
			}
		}

		public override bool AddView(EditorConverter urlList)
		{
			// Reports the route, the flags and the values labelled mix through dezipCoeff; the &&
			// chain stops at the first call that returns false.
			bool accumulator = CopyFunction(urlList, optionsPosition.urlList,
				"simple delay inputRoute", userDataInitialized);
			accumulator = accumulator && DisableAddin(urlList, syncObjectAvailable.urlList,
				"simple delay used", userDataID);
			accumulator = accumulator && DisableAddin(urlList, variableDisposed.urlList,
				"simple delay inState", containerCollection);
			accumulator = accumulator && QuoteStub(urlList, currentNode.urlList,
				"simple delay mix", (float)windowToken);
			accumulator = accumulator && QuoteStub(urlList, syncObjectHeader.urlList,
				"simple delay delayTime", (float)session);
			accumulator = accumulator && QuoteStub(urlList, rootGenerator.urlList,
				"simple delay feedback", (float)propStoreInitialized);
			accumulator = accumulator && QuoteStub(urlList, captionToken.urlList,
				"simple delay coeffLP", (float)versionHeader);
			accumulator = accumulator && QuoteStub(urlList, nextLine.urlList,
				"simple delay coeffHP", (float)currentSyncObject);
			accumulator = accumulator && QuoteStub(urlList, windowInitialized.urlList,
				"simple delay dezipCoeff", (float)childGenerator);

			return accumulator;
		}

		#endregion
	}

	#endregion

	#region Command Delay

	/// <summary>
	/// class for world delay commands
	/// </summary>
	public class ControlType : SelectionScope
	{
		#region Constants

		public const float lockList = 1f;
		public const float previousVariable = 2500f;

		#endregion

		#region Constructor

		/// <summary>
		/// Supplies MemoryCollection.colorList, snapshot id 1800 and eleven pairs in the base
		/// parameter order, so (1803, 1802) becomes the used flag, (1805, 1804) the in-state and
		/// (1807, 1806) the input route, whose update id 1806 also reaches NodeService.
		/// </summary>
		public ControlType(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, MemoryCollection.colorList, 1800,
				  new OutlineLoader(1803, 1802), new OutlineLoader(1805, 1804), new OutlineLoader(1807, 1806), new OutlineLoader(1809, 1808),
				  new OutlineLoader(1811, 1810), new OutlineLoader(1813, 1812), new OutlineLoader(1815, 1814), new OutlineLoader(1817, 1816),
				  new OutlineLoader(1819, 1818), new OutlineLoader(1821, 1820), new OutlineLoader(1823, 1822))
		{
		}

		#endregion
	}

	#endregion
}
