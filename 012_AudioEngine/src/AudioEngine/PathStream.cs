/*
 * Keeps the state of a processor with two input routes: route ints, two group ids, two floats, a
 * listen selector and three PluginToken records of eight floats each. Every setter stores its
 * value while holding the lock on categoryID and immediately forwards it with a fixed id. For
 * every setter here, that id is one less than the id AddView reports the same field under, for
 * example 4404 and 4405. The second route depends on parentQuery: when it is false the route
 * mirrors fontCollection, and when it is true it is nodeEnabled. CopyQueue resends the route
 * whenever the value it would pick changes. DisposeSymbol restores defaults, HideNetwork writes
 * everything to a ConfigQueue, and AddView reports fields until a call fails.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	public sealed class PathStream : ConnectionEditor, MenuItemAttribute, LineTable
	{
		/// <summary>
		/// The base class receives three ContextProvider objects built from the instance number
		/// before this body runs. The three PluginToken records are created here, and the fixed ids
		/// are set before DisposeSymbol fills in the defaults.
		/// </summary>
		public PathStream(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, DetachStore(cancelInitialized))
		{
			for (int i = 0; i < 3; i++)
			{
				this.currentNames.Add(new PluginToken());
			}

			this.variableCollection = 4406;
			this.lineInitialized = MemoryCollection.userDataToken;
			this.queryPosition = MemoryCollection.rootVariable;

			this.DisposeSymbol();
		}

		/// <summary>
		/// Gives each instance three consecutive numbers starting at urlList times 3. For example,
		/// instance 2 gets 6, 7 and 8, so the ranges of different instances do not overlap.
		/// </summary>
		private static List<ContextProvider> DetachStore(int urlList)
		{
			List<ContextProvider> message = new List<ContextProvider>();

			int mixerBoard = urlList * 3;

			for (int sliceSize = 0; sliceSize < 3; sliceSize++)
			{
				message.Add(new ContextProvider(15, mixerBoard + sliceSize));
			}

			return message;
		}

		public override void DisposeSymbol()
		{
			this.fontCollection = MemoryCollection.cancelInitialized;
			this.nodeEnabled = MemoryCollection.cancelInitialized;

			this.nextUserData = (uint)SaveDialog;
			this.rootLock = (uint)SaveDialog;

			this.containerCollection = false;
			this.lastCancel = 0.1f;
			this.versionList = 0.4f;
			// Minus one is the value CheckQueue uses for MultiBandCompSoloSource.OFF.
			this.messageEnabled = -1;

			this.parentQuery = false;

			for (int i = 0; i < 3; i++)
			{
				this.currentNames[i].CheckMenuItem();
			}
		}

		/// <summary>
		/// Values go to activator in a fixed order. The second route is written as the value
		/// EnableAssistant picks, not as nodeEnabled directly. uint fields go through RebuildImage
		/// and floats through CheckMenuItem.
		/// </summary>
		public override void HideNetwork(BuilderOptions urlList)
		{
			lock (this.categoryID)
			{
				ConfigQueue activator = ConfigQueue.UnregisterEditor(4400, 130);

				activator.DisconnectDialog(this.SaveDialog);
				activator.QuoteOptions(this.userDataID);
				activator.QuoteOptions(this.containerCollection);
				activator.DisconnectDialog(this.fontCollection);
				activator.DisconnectDialog(this.EnableAssistant());
				activator.RebuildImage(this.nextUserData);
				activator.RebuildImage(this.rootLock);
				activator.CheckMenuItem(this.lastCancel);
				activator.CheckMenuItem(this.versionList);
				activator.DisconnectDialog(this.messageEnabled);

				// Each record writes its eight floats in the same order as PluginToken's
				// properties.
				for (int i = 0; i < 3; i++)
				{
					activator.CheckMenuItem(this.currentNames[i].NavigateSolution);
					activator.CheckMenuItem(this.currentNames[i].SplitStore);
					activator.CheckMenuItem(this.currentNames[i].DisconnectDialog);
					activator.CheckMenuItem(this.currentNames[i].SortForm);
					activator.CheckMenuItem(this.currentNames[i].LoadWindow);
					activator.CheckMenuItem(this.currentNames[i].QuoteSymbol);
					activator.CheckMenuItem(this.currentNames[i].RebuildImage);
					activator.CheckMenuItem(this.currentNames[i].ResolveDockingPane);
				}

				urlList.DeleteToolbox(activator, false);
			}
		}

		public override int AllocateActivator
		{
			get
			{
				return 2;
			}
		}

		public override int CopyVector
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Index 0 stores fontCollection and sends it with slot 0. If parentQuery is false, slot 1
		/// is resent too, because slot 1 mirrors slot 0. Index 1 stores nodeEnabled but sends only
		/// when parentQuery is true. For example, with parentQuery false, InsertToolbar(1, 5) keeps
		/// 5 without sending anything. Any other index is ignored.
		/// </summary>
		public override void InsertToolbar(int urlList, int cancelInitialized)
		{
			lock (this.categoryID)
			{
				if (urlList == 0)
				{
					this.fontCollection = cancelInitialized;
					this.DeployProcess(this.variableCollection, 0, this.fontCollection);

					if (!this.parentQuery)
					{
						this.CopyQueue();
					}
				}
				else if (urlList == 1)
				{
					this.nodeEnabled = cancelInitialized;

					if (this.parentQuery)
					{
						this.CopyQueue();
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored route for index 0 or 1. Any other index returns
		/// MemoryCollection.cancelInitialized, which is also the value DisposeSymbol resets both
		/// routes to.
		/// </summary>
		public override int ReplaceActivity(int urlList)
		{
			int sliceSize = MemoryCollection.cancelInitialized;

			lock (this.categoryID)
			{
				if (urlList == 0)
				{
					sliceSize = this.fontCollection;
				}
				else if (urlList == 1)
				{
					sliceSize = this.nodeEnabled;
				}
			}

			return sliceSize;
		}

		/// <summary>
		/// Index 0 uses lineInitialized, and every other index, including negative ones, uses
		/// queryPosition. Both are offset by SaveDialog.
		/// </summary>
		public override int SplitContext(int urlList)
		{
			int context = urlList == 0 ? this.lineInitialized : this.queryPosition;

			return context + SaveDialog;
		}

		/// <summary>
		/// Gives the value in force for the second route: fontCollection while parentQuery is
		/// false, nodeEnabled once it is true.
		/// </summary>
		private int EnableAssistant()
		{
			if (!this.parentQuery)
			{
				return this.fontCollection;
			}

			return this.nodeEnabled;
		}

		/// <summary>
		/// Also called from inside locked setters. C# locks are re-entrant for the thread that
		/// holds them, so taking the lock again here does not block.
		/// </summary>
		private void CopyQueue()
		{
			lock (this.categoryID)
			{
				this.DeployProcess(this.variableCollection, 1, this.EnableAssistant());
			}
		}

		public bool FindToolbar
		{
			set
			{
				lock (this.categoryID)
				{
					this.containerCollection = value;
					this.DisposeToolbar(4404, this.containerCollection);
				}
			}
		}

		public uint ReduceControl
		{
			set
			{
				lock (this.categoryID)
				{
					this.nextUserData = value;
					this.DisableCommand(4428, this.nextUserData);
				}
			}
		}

		public uint IncreaseTreeNode
		{
			set
			{
				lock (this.categoryID)
				{
					this.rootLock = value;
					this.DisableCommand(4430, this.rootLock);
				}
			}
		}

		public float QuoteOutline
		{
			set
			{
				lock (this.categoryID)
				{
					this.lastCancel = value;
					this.ReplaceRegistry(4408, this.lastCancel);
				}
			}
		}

		public float HidePane
		{
			set
			{
				lock (this.categoryID)
				{
					this.versionList = value;
					this.ReplaceRegistry(4410, this.versionList);
				}
			}
		}

		/// <summary>
		/// Maps the enum to -1, 0, 1 or 2 and applies it through ConnectNetwork. A value outside
		/// the four listed cases leaves messageEnabled unchanged and sends nothing.
		/// </summary>
		public void CheckQueue(MultiBandCompSoloSource urlList)
		{
			switch (urlList)
			{
				case MultiBandCompSoloSource.OFF:
					this.ConnectNetwork = -1;
					break;
				case MultiBandCompSoloSource.Low_Band:
					this.ConnectNetwork = 0;
					break;
				case MultiBandCompSoloSource.Mid_Band:
					this.ConnectNetwork = 1;
					break;
				case MultiBandCompSoloSource.High_Band:
					this.ConnectNetwork = 2;
					break;
			}
		}

		public int ConnectNetwork
		{
			set
			{
				lock (this.categoryID)
				{
					this.messageEnabled = value;
					this.OrderDisk(4432, this.messageEnabled);
				}
			}
		}

		/// <summary>
		/// Resends slot 1 straight away. For example, with fontCollection 3 and nodeEnabled 7,
		/// setting true sends 7 and setting false sends 3.
		/// </summary>
		public bool ResolveAction
		{
			set
			{
				lock (this.categoryID)
				{
					this.parentQuery = value;
					this.CopyQueue();
				}
			}
		}

		/// <summary>
		/// urlList selects one of the three records, so only 0, 1 and 2 are valid. Other values
		/// make the List indexer throw before anything is stored.
		/// </summary>
		public void ReduceIcon(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].NavigateSolution = cancelInitialized;
				this.UncheckDrive(4412, urlList, this.currentNames[urlList].NavigateSolution);
			}
		}

		public void FormatAddin(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].SplitStore = cancelInitialized;
				this.UncheckDrive(4414, urlList, this.currentNames[urlList].SplitStore);
			}
		}

		public void RebuildPartition(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].DisconnectDialog = cancelInitialized;
				this.UncheckDrive(4416, urlList, this.currentNames[urlList].DisconnectDialog);
			}
		}

		public void ConnectTeltanex(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].SortForm = cancelInitialized;
				this.UncheckDrive(4418, urlList, this.currentNames[urlList].SortForm);
			}
		}

		public void CopyProcess(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].LoadWindow = cancelInitialized;
				this.UncheckDrive(4420, urlList, this.currentNames[urlList].LoadWindow);
			}
		}

		public void ProcessXmlFile(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].QuoteSymbol = cancelInitialized;
				this.UncheckDrive(4422, urlList, this.currentNames[urlList].QuoteSymbol);
			}
		}

		public void ShowDirectory(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].RebuildImage = cancelInitialized;
				this.UncheckDrive(4424, urlList, this.currentNames[urlList].RebuildImage);
			}
		}

		public void SortDomain(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.currentNames[urlList].ResolveDockingPane = cancelInitialized;
				this.UncheckDrive(4426, urlList, this.currentNames[urlList].ResolveDockingPane);
			}
		}

		/// <summary>
		/// The chain starts from true and stops calling at the first false result. Both route
		/// entries use id 4407, told apart by index 0 and 1, and the second reports the value
		/// EnableAssistant picks.
		/// </summary>
		public override bool AddView(EditorConverter urlList)
		{
			bool ok = true;

			ok = ok && this.DisableAddin(urlList, 4403, "Multi-Band Comp used", this.userDataID);
			ok = ok && this.DisableAddin(urlList, 4405, "Multi-Band Comp inState", this.containerCollection);

			ok = ok && this.CopyConnection(urlList, 4407, "Multi-Band Comp main input route", 0, 0,
				     this.fontCollection);
			ok = ok && this.CopyConnection(urlList, 4407, "Multi-Band Comp sidechain input route", 1, 1,
				     this.EnableAssistant());
			ok = ok && this.QuoteAspect(urlList, 4429, "Multi-Band Comp read group", this.nextUserData);
			ok = ok && this.QuoteAspect(urlList, 4431, "Multi-Band Comp write group", this.rootLock);

			ok = ok && this.QuoteStub(urlList, 4409, "Multi-Band Comp low freq", this.lastCancel);
			ok = ok && this.QuoteStub(urlList, 4411, "Multi-Band Comp high freq", this.versionList);

			ok = ok && this.CopyFunction(urlList, 4433, "Multi-Band Comp sc listen band", this.messageEnabled);

			for (int i = 0; i < 3; i++)
			{
				ok = ok && this.DisconnectAddin(urlList, 4413, "Multi-Band Comp threshold", i, i,
					     this.currentNames[i].NavigateSolution);
				ok = ok && this.DisconnectAddin(urlList, 4415, "Multi-Band Comp ratio", i, i,
					     this.currentNames[i].SplitStore);
				ok = ok && this.DisconnectAddin(urlList, 4417, "Multi-Band Comp attack", i, i,
					     this.currentNames[i].DisconnectDialog);
				ok = ok && this.DisconnectAddin(urlList, 4419, "Multi-Band Comp release", i, i,
					     this.currentNames[i].SortForm);
				ok = ok && this.DisconnectAddin(urlList, 4421, "Multi-Band Comp knee1", i, i,
					     this.currentNames[i].LoadWindow);
				ok = ok && this.DisconnectAddin(urlList, 4423, "Multi-Band Comp knee2", i, i,
					     this.currentNames[i].QuoteSymbol);
				ok = ok && this.DisconnectAddin(urlList, 4425, "Multi-Band Comp maxGR", i, i,
					     this.currentNames[i].RebuildImage);
				ok = ok && this.DisconnectAddin(urlList, 4427, "Multi-Band Comp make-up", i, i,
					     this.currentNames[i].ResolveDockingPane);
			}

			return ok;
		}

		public const int nameID = 3;
		private readonly int variableCollection;
		private readonly int lineInitialized;
		private readonly int queryPosition;

		private int fontCollection;
		private int nodeEnabled;
		private uint nextUserData;
		private uint rootLock;

		private bool containerCollection;
		private float lastCancel;
		private float versionList;
		private int messageEnabled;

		private bool parentQuery;

		private readonly List<PluginToken> currentNames = new List<PluginToken>();
	}

	/// <summary>
	/// A plain holder for eight floats, with no range checks. The constructor calls CheckMenuItem,
	/// so every new record starts with the same defaults that DisposeSymbol later restores.
	/// </summary>
	class PluginToken
	{
		private float urlList;
		private float cancelInitialized;
		private float parentVersion;
		private float childUrl;
		private float userDataID;
		private float categoryID;
		private float keywordsCount;
		private float queryCache;

		public PluginToken()
		{
			this.CheckMenuItem();
		}

		public float NavigateSolution
		{
			get
			{
				return this.urlList;
			}
			set
			{
				this.urlList = value;
			}
		}

		public float SplitStore
		{
			get
			{
				return this.cancelInitialized;
			}
			set
			{
				this.cancelInitialized = value;
			}
		}

		public float DisconnectDialog
		{
			get
			{
				return this.parentVersion;
			}
			set
			{
				this.parentVersion = value;
			}
		}

		public float SortForm
		{
			get
			{
				return this.childUrl;
			}
			set
			{
				this.childUrl = value;
			}
		}

		public float LoadWindow
		{
			get
			{
				return this.userDataID;
			}
			set
			{
				this.userDataID = value;
			}
		}

		public float QuoteSymbol
		{
			get
			{
				return this.categoryID;
			}
			set
			{
				this.categoryID = value;
			}
		}

		public float RebuildImage
		{
			get
			{
				return this.keywordsCount;
			}
			set
			{
				this.keywordsCount = value;
			}
		}

		public float ResolveDockingPane
		{
			get
			{
				return this.queryCache;
			}
			set
			{
				this.queryCache = value;
			}
		}

		/// <summary>
		/// All fields are zero except SplitStore, which is 1.01, and DisconnectDialog and SortForm,
		/// which are both 0.5.
		/// </summary>
		public void CheckMenuItem()
		{
			this.urlList = 0.0f;
			this.cancelInitialized = 1.01f;
			this.parentVersion = 0.5f;
			this.childUrl = 0.5f;
			this.userDataID = 0.0f;
			this.categoryID = 0.0f;
			this.keywordsCount = 0.0f;
			this.queryCache = 0.0f;
		}
	}
}
