/*
 * Keeps one instance's monitor-section state: per-leg routes, trims, delays, switches and input
 * selections, held in six-element and two-element arrays plus single fields. The constructor
 * resets every field to its default through CheckProject. Each setter stores its value and then
 * sends it on through a base method chosen by value type, tagged with its own even number.
 * AttachAddin writes the whole state into an ImageHelper in ascending order of those numbers and
 * hands it to a ComponentSerializer. SortOptions checks every field against a FormSite and uses
 * the next odd number for each. ClearGroup and the methods beside it turn a leg index into a slot
 * address inside this instance's block.
 */
using System;

namespace AudioEngine
{
	public class ComponentScope : MemoryEventArgs
	{
		/// <summary>
		/// Numeric values 0 to 3 are what get sent: cast to int for ClearStore and RebuildTemplate,
		/// and to uint for InsertSymbol in AttachAddin.
		/// </summary>
		public enum ConnectionSet { AsmIp = 0, AflIp = 1, PflIp = 2, AuxIp = 3, }

		/// <summary>
		/// NoIp (3) is the reset value for every WindowTable field, and IpCount (4) equals the
		/// number of members before it.
		/// </summary>
		public enum WindowTable { MonIp = 0, AflIp = 1, PflIp = 2, NoIp = 3, IpCount = 4, }

		/// <summary>
		/// Exclusive upper bound on the leg index for ClearGroup, EnableSymbol and SortEditor; it
		/// matches the length of the six-element arrays.
		/// </summary>
		public const int containerCollection = 6;
		public const int valuesCache = 6;
		/// <summary>
		/// Exclusive leg bound for SaveDevice and BatchBuildAssistant; it is also added to
		/// keywordsPosition to give the 24-slot block size.
		/// </summary>
		public const int sessionInitialized = 2;
		public const int cancelToken = 2;
		public const int activeNames = 960;
		private const int wrapperPosition = 0;
		/// <summary>
		/// Offsets inside the block: legs map to 0–5 (ClearGroup), 6–7 (SaveDevice), 8–13
		/// (EnableSymbol), 16–21 (SortEditor) and 22–23 (BatchBuildAssistant), so none of these
		/// ranges overlap.
		/// </summary>
		private const int outputSet = 6;
		private const int captionInstance = 8;
		private const int childLine = 16;
		private const int keywordsPosition = 22;
		private WindowTable previousKeywords;
		private bool pathID;
		private bool filterMap;
		private bool containerLength;
		private bool containerInstance;
		private bool windowHandle;
		private bool @lock;
		private bool sessionHeader;
		private bool parentCategory;
		private ConnectionSet variableInitialized;
		private ConnectionSet categoryHeader;
		private WindowTable handlerCount;
		private bool rootSession;
		private WindowTable colorCollection;
		private bool parentFilter;
		private bool nameLength;
		private bool namesID;
		/// <summary>
		/// The six-element arrays are indexed by leg 0–5; an index outside that range in a setter
		/// throws IndexOutOfRangeException before anything is stored or sent.
		/// </summary>
		private readonly int[] firstSession = new int[6];
		private readonly float[] variableDisposed = new float[6];
		private readonly int[] syncObjectList = new int[6];
		private readonly int[] keywordsSet = new int[6];
		private readonly bool[] currentName = new bool[6];
		private readonly bool[] parentColor = new bool[6];
		private readonly int[] rootTimer = new int[6];
		private readonly uint[] keywordsID = new uint[6];
		private readonly float[] activeOutput = new float[6];
		private readonly float[] childSession = new float[6];
		private readonly int[] addressInitialized = new int[6];
		private readonly float[] nodeLength = new float[6];
		/// <summary>
		/// The two-element arrays are indexed 0–1, so per-leg setters on them accept only those two
		/// indices.
		/// </summary>
		private readonly int[] captionCount = new int[2];
		private readonly float[] syncObjectToken = new float[2];
		private readonly int[] urlList = new int[2];
		private readonly float[] parentLock = new float[2];
		private readonly int[] dataDisposed = new int[2];
		private readonly int[] outputEnabled = new int[2];
		private readonly bool[] managerInitialized = new bool[2];
		private readonly bool[] currentColor = new bool[2];
		private readonly int[] activeFont = new int[2];
		private readonly uint[] propStore = new uint[2];
		private readonly float[] handlerLength = new float[2];
		private readonly int[] pathCollection = new int[2];

		/// <summary>
		/// The base constructor runs first, then CheckProject assigns the defaults directly to the
		/// fields rather than through the setters, so nothing is sent during construction.
		/// </summary>
		public ComponentScope(ComponentSerializer nextPropStore, int syncObjectCache): base(nextPropStore, syncObjectCache)
		{
			CheckProject();
		}

		/// <summary>
		/// Sealed, so subclasses can't change the reset. The five helpers cover disjoint field
		/// groups that together reset every field once, and each group mostly matches one check
		/// group in SortOptions.
		/// </summary>
		public sealed override void CheckProject()
		{
			FreeXmlFile();
			ViewMenu();
			EditStream();
			AttachToolbox();
			ViewMemory();
		}

		/// <summary>
		/// Route ints go to ResourceQueue.syncObjectCache, floats and uints to 0, bools to false,
		/// and previousKeywords to NoIp. It also resets childSession, although PublishDialog is
		/// what checks that field.
		/// </summary>
		private void FreeXmlFile()
		{
			for (int nextPropStore = 0; nextPropStore < 6; nextPropStore++)
			{
				firstSession[nextPropStore] = ResourceQueue.syncObjectCache;
				variableDisposed[nextPropStore] = 0.0f;
				syncObjectList[nextPropStore] = ResourceQueue.syncObjectCache;
				keywordsSet[nextPropStore] = ResourceQueue.syncObjectCache;
				currentName[nextPropStore] = false;
				parentColor[nextPropStore] = false;
				rootTimer[nextPropStore] = ResourceQueue.syncObjectCache;
				keywordsID[nextPropStore] = 0;
				activeOutput[nextPropStore] = 0;
				childSession[nextPropStore] = 0;
			}
			previousKeywords = WindowTable.NoIp;
			pathID = false;
			filterMap = false;
			containerLength = false;
			containerInstance = false;
		}

		/// <summary>
		/// The two ConnectionSet fields start at PflIp (value 2), not 0, so a fresh instance
		/// already holds 2 in both.
		/// </summary>
		private void ViewMenu()
		{
			windowHandle = false;
			@lock = false;
			sessionHeader = false;
			parentCategory = false;
			variableInitialized = ConnectionSet.PflIp;
			categoryHeader = ConnectionSet.PflIp;
		}

		/// <summary>
		/// Resets only the pair that ShowResource checks: routes to ResourceQueue.syncObjectCache
		/// and trims to 0.
		/// </summary>
		private void EditStream()
		{
			for (int nextPropStore = 0; nextPropStore < 6; nextPropStore++)
			{
				addressInitialized[nextPropStore] = ResourceQueue.syncObjectCache;
				nodeLength[nextPropStore] = 0;
			}
		}

		/// <summary>
		/// Resets the fields GenerateBitmap checks, including handlerCount to NoIp and rootSession
		/// to false.
		/// </summary>
		private void AttachToolbox()
		{
			for (int nextPropStore = 0; nextPropStore < 2; nextPropStore++)
			{
				captionCount[nextPropStore] = ResourceQueue.syncObjectCache;
				syncObjectToken[nextPropStore] = 0;
				urlList[nextPropStore] = ResourceQueue.syncObjectCache;
				parentLock[nextPropStore] = 0;
			}
			handlerCount = WindowTable.NoIp;
			rootSession = false;
		}

		/// <summary>
		/// Resets the fields SelectSelection checks, including pathCollection, which that method
		/// checks last.
		/// </summary>
		private void ViewMemory()
		{
			for (int nextPropStore = 0; nextPropStore < 2; nextPropStore++)
			{
				pathCollection[nextPropStore] = ResourceQueue.syncObjectCache;
				dataDisposed[nextPropStore] = ResourceQueue.syncObjectCache;
				outputEnabled[nextPropStore] = ResourceQueue.syncObjectCache;
				managerInitialized[nextPropStore] = false;
				currentColor[nextPropStore] = false;
				activeFont[nextPropStore] = ResourceQueue.syncObjectCache;
				propStore[nextPropStore] = 0;
				handlerLength[nextPropStore] = 0;
			}
			colorCollection = WindowTable.NoIp;
			parentFilter = false;
			nameLength = false;
			namesID = false;
		}

		/// <summary>
		/// Each instance occupies 24 slots, so consecutive instances never overlap. The highest
		/// slot used is keywordsPosition + 1 = 23, which stays within this stride.
		/// </summary>
		public override int CheckFunction => keywordsPosition + sessionInitialized;

		/// <summary>
		/// Returns offsets 0–5 of this instance's block. For example, with wrapperDisposed 1 and
		/// leg 4 the result is containerCache + 24 + 4 = containerCache + 28.
		/// </summary>
		public int ClearGroup(int nextPropStore)
		{
			if (nextPropStore < 0 || nextPropStore >= containerCollection)
			{
				throw new ArgumentOutOfRangeException("leg");
			}

			return ConnectOptions() + nextPropStore;
		}

		/// <summary>
		/// Returns offsets 8–13. For example, leg 5 gives ConnectOptions() + 8 + 5 = block base +
		/// 13.
		/// </summary>
		public int EnableSymbol(int nextPropStore)
		{
			if (nextPropStore < 0 || nextPropStore >= containerCollection)
			{
				throw new ArgumentOutOfRangeException("leg");
			}

			return ConnectOptions() + captionInstance + nextPropStore;
		}

		/// <summary>
		/// Returns offsets 16–21. With wrapperDisposed 1 and leg 3 the result is containerCache +
		/// 24 + 16 + 3 = containerCache + 43. None of the five address methods returns offsets 14
		/// or 15.
		/// </summary>
		public int SortEditor(int nextPropStore)
		{
			if (nextPropStore < 0 || nextPropStore >= containerCollection)
			{
				throw new ArgumentOutOfRangeException("leg");
			}

			return ConnectOptions() + childLine + nextPropStore;
		}

		/// <summary>
		/// Only two legs are allowed here (sessionInitialized), at offsets 22 and 23, the last
		/// two slots of this instance's block.
		/// </summary>
		public int BatchBuildAssistant(int nextPropStore)
		{
			if (nextPropStore < 0 || nextPropStore >= sessionInitialized)
			{
				throw new ArgumentOutOfRangeException("leg");
			}

			return ConnectOptions() + keywordsPosition + nextPropStore;
		}

		/// <summary>
		/// Only legs 0 and 1 pass, which gives offsets 6 and 7. These sit between ClearGroup's 0–5
		/// and EnableSymbol's first offset, 8.
		/// </summary>
		public int SaveDevice(int nextPropStore)
		{
			if (nextPropStore < 0 || nextPropStore >= sessionInitialized)
			{
				throw new ArgumentOutOfRangeException("leg");
			}

			return ConnectOptions() + outputSet + nextPropStore;
		}

		/// <summary>
		/// Base address of this instance's block: the shared start plus wrapperDisposed whole
		/// blocks of CheckFunction (24) slots each. With wrapperDisposed 2 the base is
		/// containerCache + 48.
		/// </summary>
		private int ConnectOptions() => ResourceQueue.containerCache + wrapperDisposed * CheckFunction;
		/// <summary>
		/// Evaluates to 40.
		/// </summary>
		public override int RemoveCondition => 0xA * 0x4;

		/// <summary>
		/// Takes the same lock as every setter, so the snapshot never catches a setter halfway
		/// through. ExitDatabase is written first, then each of the 41 fields exactly once, in
		/// ascending order of the setter numbers 7602 to 7682. The writer method depends on type:
		/// SortReference for int arrays, CopyEmulator for float arrays, GenerateDockingPane for
		/// bool arrays, CheckMenuItem for uint arrays, UncheckMethod for bools, ExitActivator for
		/// WindowTable as int, and InsertSymbol for ConnectionSet as uint.
		/// </summary>
		public override void AttachAddin(ComponentSerializer nextPropStore)
		{
			lock (filterInitialized)
			{
				ImageHelper setSettingsBrushText = ImageHelper.PrintStub(7600, 0x200);
				setSettingsBrushText.ExitActivator(ExitDatabase);
				setSettingsBrushText.SortReference(firstSession);
				setSettingsBrushText.CopyEmulator(variableDisposed);
				setSettingsBrushText.ExitActivator((int)previousKeywords);
				setSettingsBrushText.SortReference(syncObjectList);
				setSettingsBrushText.UncheckMethod(pathID);
				setSettingsBrushText.UncheckMethod(filterMap);
				setSettingsBrushText.UncheckMethod(containerLength);
				setSettingsBrushText.SortReference(keywordsSet);
				setSettingsBrushText.GenerateDockingPane(currentName);
				setSettingsBrushText.GenerateDockingPane(parentColor);
				setSettingsBrushText.SortReference(rootTimer);
				setSettingsBrushText.UncheckMethod(containerInstance);
				setSettingsBrushText.CheckMenuItem(keywordsID);
				setSettingsBrushText.CopyEmulator(activeOutput);
				setSettingsBrushText.SortReference(addressInitialized);
				setSettingsBrushText.CopyEmulator(nodeLength);
				setSettingsBrushText.SortReference(captionCount);
				setSettingsBrushText.CopyEmulator(syncObjectToken);
				setSettingsBrushText.SortReference(urlList);
				// handlerCount comes here, after urlList, because its setter number 7640 follows
				// urlList's 7638.
				setSettingsBrushText.ExitActivator((int)handlerCount);
				setSettingsBrushText.UncheckMethod(rootSession);
				setSettingsBrushText.CopyEmulator(parentLock);
				// childSession comes after parentLock and before pathCollection because its
				// number, 7646, falls between 7644 and 7648.
				setSettingsBrushText.CopyEmulator(childSession);
				setSettingsBrushText.SortReference(pathCollection);
				setSettingsBrushText.UncheckMethod(windowHandle);
				setSettingsBrushText.UncheckMethod(@lock);
				setSettingsBrushText.UncheckMethod(sessionHeader);
				setSettingsBrushText.UncheckMethod(parentCategory);
				setSettingsBrushText.InsertSymbol((uint)variableInitialized);
				setSettingsBrushText.InsertSymbol((uint)categoryHeader);
				setSettingsBrushText.SortReference(dataDisposed);
				setSettingsBrushText.ExitActivator((int)colorCollection);
				setSettingsBrushText.UncheckMethod(parentFilter);
				setSettingsBrushText.UncheckMethod(nameLength);
				setSettingsBrushText.SortReference(outputEnabled);
				setSettingsBrushText.GenerateDockingPane(managerInitialized);
				setSettingsBrushText.GenerateDockingPane(currentColor);
				setSettingsBrushText.SortReference(activeFont);
				setSettingsBrushText.UncheckMethod(namesID);
				setSettingsBrushText.CheckMenuItem(propStore);
				setSettingsBrushText.CopyEmulator(handlerLength);

				// The handoff happens inside the lock, so setters wait until RemoveResource
				// returns.
				nextPropStore.RemoveResource(setSettingsBrushText, false);
			}
		}

		/// <summary>
		/// Same shape for every per-leg int setter: store under the lock, then call
		/// PublishComponent with this setter's number, the index and the stored value. The matching
		/// check in GenerateStub uses 7603, one above this setter's number.
		/// </summary>
		public void ShowRegistry(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				firstSession[nextPropStore] = syncObjectCache;
				PublishComponent(7602, nextPropStore, firstSession[nextPropStore]);
			}
		}

		/// <summary>
		/// Per-leg float setters send through EditStub. An index outside 0–5 throws before the trim
		/// changes.
		/// </summary>
		public void RebuildControl(int nextPropStore, float syncObjectCache)
		{
			lock (filterInitialized)
			{
				variableDisposed[nextPropStore] = syncObjectCache;
				EditStub(7604, nextPropStore, variableDisposed[nextPropStore]);
			}
		}

		/// <summary>
		/// Write-only: the value is read back only by AttachAddin and SortOptions. ClearStore gets
		/// the enum as an int, so NoIp sends 3.
		/// </summary>
		public WindowTable InsertReference
		{
			set
			{
				lock (filterInitialized)
				{
					previousKeywords = value;
					ClearStore(7606, (int)previousKeywords);
				}
			}
		}

		public void LoadDomain(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				syncObjectList[nextPropStore] = syncObjectCache;
				PublishComponent(7608, nextPropStore, syncObjectList[nextPropStore]);
			}
		}

		/// <summary>
		/// Bool setters send through OpenToolbox with their own number; none of these properties
		/// has a getter.
		/// </summary>
		public bool DeployImage
		{
			set
			{
				lock (filterInitialized)
				{
					pathID = value;
					OpenToolbox(7610, pathID);
				}
			}
		}

		public bool SortConnection
		{
			set
			{
				lock (filterInitialized)
				{
					filterMap = value;
					OpenToolbox(7612, filterMap);
				}
			}
		}

		public bool ReplaceDomain
		{
			set
			{
				lock (filterInitialized)
				{
					containerLength = value;
					OpenToolbox(7614, containerLength);
				}
			}
		}

		public void DisposeCondition(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				keywordsSet[nextPropStore] = syncObjectCache;
				PublishComponent(7616, nextPropStore, keywordsSet[nextPropStore]);
			}
		}

		/// <summary>
		/// Per-leg bool setters send through OrderBuilder with the leg index and the stored flag.
		/// </summary>
		public void AllocateStub(int nextPropStore, bool syncObjectCache)
		{
			lock (filterInitialized)
			{
				currentName[nextPropStore] = syncObjectCache;
				OrderBuilder(7618, nextPropStore, currentName[nextPropStore]);
			}
		}

		public void UncheckVector(int nextPropStore, bool syncObjectCache)
		{
			lock (filterInitialized)
			{
				parentColor[nextPropStore] = syncObjectCache;
				OrderBuilder(7620, nextPropStore, parentColor[nextPropStore]);
			}
		}

		public void JoinResource(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				rootTimer[nextPropStore] = syncObjectCache;
				PublishComponent(7622, nextPropStore, rootTimer[nextPropStore]);
			}
		}

		public bool ExtractToolbox
		{
			set
			{
				lock (filterInitialized)
				{
					containerInstance = value;
					OpenToolbox(7624, containerInstance);
				}
			}
		}

		/// <summary>
		/// Per-leg uint setters send through ProcessOptions.
		/// </summary>
		public void DeployBookmark(int nextPropStore, uint syncObjectCache)
		{
			lock (filterInitialized)
			{
				keywordsID[nextPropStore] = syncObjectCache;
				ProcessOptions(7626, nextPropStore, keywordsID[nextPropStore]);
			}
		}

		/// <summary>
		/// Copies only the first six elements and sends each one separately, with 7628 and its
		/// index. Extra elements are ignored. A shorter array throws IndexOutOfRangeException
		/// partway through, after the earlier elements have already been stored and sent. A null
		/// array throws NullReferenceException before anything changes.
		/// </summary>
		public void DetachPackage(float[] nextPropStore)
		{
			lock (filterInitialized)
			{
				for (int syncObjectCache = 0; syncObjectCache < 6; syncObjectCache++)
				{
					activeOutput[syncObjectCache] = nextPropStore[syncObjectCache];
					EditStub(7628, syncObjectCache, activeOutput[syncObjectCache]);
				}
			}
		}

		/// <summary>
		/// Works the same way as DetachPackage, but for childSession with number 7646.
		/// </summary>
		public void OpenTextFile(float[] nextPropStore)
		{
			lock (filterInitialized)
			{
				for (int syncObjectCache = 0; syncObjectCache < 6; syncObjectCache++)
				{
					childSession[syncObjectCache] = nextPropStore[syncObjectCache];
					EditStub(7646, syncObjectCache, childSession[syncObjectCache]);
				}
			}
		}

		public void LoadAspect(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				pathCollection[nextPropStore] = syncObjectCache;
				PublishComponent(7648, nextPropStore, pathCollection[nextPropStore]);
			}
		}

		public bool CleanActivator
		{
			set
			{
				lock (filterInitialized)
				{
					windowHandle = value;
					OpenToolbox(7650, windowHandle);
				}
			}
		}

		public bool RebuildDrive
		{
			set
			{
				lock (filterInitialized)
				{
					@lock = value;
					OpenToolbox(7652, @lock);
				}
			}
		}

		public bool BuildOutline
		{
			set
			{
				lock (filterInitialized)
				{
					sessionHeader = value;
					OpenToolbox(7654, sessionHeader);
				}
			}
		}

		public bool OpenDevice
		{
			set
			{
				lock (filterInitialized)
				{
					parentCategory = value;
					OpenToolbox(7656, parentCategory);
				}
			}
		}

		/// <summary>
		/// Sends the ConnectionSet as an int through ClearStore; for example, PflIp sends 2.
		/// </summary>
		public ConnectionSet SaveAddin
		{
			set
			{
				lock (filterInitialized)
				{
					variableInitialized = value;
					ClearStore(7658, (int)variableInitialized);
				}
			}
		}

		public ConnectionSet BuildTeltanex
		{
			set
			{
				lock (filterInitialized)
				{
					categoryHeader = value;
					ClearStore(7660, (int)categoryHeader);
				}
			}
		}

		/// <summary>
		/// Its number, 7630, sits between DetachPackage's 7628 and BatchBuildDevice's 7632, and
		/// that sets its place in AttachAddin's write order.
		/// </summary>
		public void ChangeLine(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				addressInitialized[nextPropStore] = syncObjectCache;
				PublishComponent(7630, nextPropStore, addressInitialized[nextPropStore]);
			}
		}

		public void BatchBuildDevice(int nextPropStore, float syncObjectCache)
		{
			lock (filterInitialized)
			{
				nodeLength[nextPropStore] = syncObjectCache;
				EditStub(7632, nextPropStore, nodeLength[nextPropStore]);
			}
		}

		public void HideDrive(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				dataDisposed[nextPropStore] = syncObjectCache;
				PublishComponent(7662, nextPropStore, dataDisposed[nextPropStore]);
			}
		}

		public void FreeActivator(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				captionCount[nextPropStore] = syncObjectCache;
				PublishComponent(7634, nextPropStore, captionCount[nextPropStore]);
			}
		}

		public void AttachAssembly(int nextPropStore, float syncObjectCache)
		{
			lock (filterInitialized)
			{
				syncObjectToken[nextPropStore] = syncObjectCache;
				EditStub(7636, nextPropStore, syncObjectToken[nextPropStore]);
			}
		}

		/// <summary>
		/// Uses 7640, one step above ListMemory's 7638, so in AttachAddin handlerCount follows
		/// urlList.
		/// </summary>
		public WindowTable DisableClient
		{
			set
			{
				lock (filterInitialized)
				{
					handlerCount = value;
					ClearStore(7640, (int)handlerCount);
				}
			}
		}

		public void ListMemory(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				urlList[nextPropStore] = syncObjectCache;
				PublishComponent(7638, nextPropStore, urlList[nextPropStore]);
			}
		}

		public bool DetachPage
		{
			set
			{
				lock (filterInitialized)
				{
					rootSession = value;
					OpenToolbox(7642, rootSession);
				}
			}
		}

		/// <summary>
		/// Sets one pfl output level leg (0 or 1) and sends it with 7644.
		/// </summary>
		public void SelectForm(int nextPropStore, float syncObjectCache)
		{
			lock (filterInitialized)
			{
				parentLock[nextPropStore] = syncObjectCache;
				EditStub(7644, nextPropStore, parentLock[nextPropStore]);
			}
		}

		public WindowTable DetachControl
		{
			set
			{
				lock (filterInitialized)
				{
					colorCollection = value;
					ClearStore(7664, (int)colorCollection);
				}
			}
		}

		public bool UnregisterStore
		{
			set
			{
				lock (filterInitialized)
				{
					parentFilter = value;
					OpenToolbox(7666, parentFilter);
				}
			}
		}

		public bool DisconnectSymbol
		{
			set
			{
				lock (filterInitialized)
				{
					nameLength = value;
					OpenToolbox(7668, nameLength);
				}
			}
		}

		public void RegisterDeployment(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				outputEnabled[nextPropStore] = syncObjectCache;
				PublishComponent(7670, nextPropStore, outputEnabled[nextPropStore]);
			}
		}

		public void RemoveDirectory(int nextPropStore, bool syncObjectCache)
		{
			lock (filterInitialized)
			{
				managerInitialized[nextPropStore] = syncObjectCache;
				OrderBuilder(7672, nextPropStore, managerInitialized[nextPropStore]);
			}
		}

		public void ExitVector(int nextPropStore, bool syncObjectCache)
		{
			lock (filterInitialized)
			{
				currentColor[nextPropStore] = syncObjectCache;
				OrderBuilder(7674, nextPropStore, currentColor[nextPropStore]);
			}
		}

		public void BatchBuildRegistry(int nextPropStore, int syncObjectCache)
		{
			lock (filterInitialized)
			{
				activeFont[nextPropStore] = syncObjectCache;
				PublishComponent(7676, nextPropStore, activeFont[nextPropStore]);
			}
		}

		public bool SearchBuilder
		{
			set
			{
				lock (filterInitialized)
				{
					namesID = value;
					OpenToolbox(7678, namesID);
				}
			}
		}

		public void ConnectComponent(int nextPropStore, uint syncObjectCache)
		{
			lock (filterInitialized)
			{
				propStore[nextPropStore] = syncObjectCache;
				ProcessOptions(7680, nextPropStore, propStore[nextPropStore]);
			}
		}

		/// <summary>
		/// Two-element version of DetachPackage. It copies indices 0 and 1 only and sends each with
		/// 7682.
		/// </summary>
		public void DisconnectDrive(float[] nextPropStore)
		{
			lock (filterInitialized)
			{
				for (int syncObjectCache = 0; syncObjectCache < 2; syncObjectCache++)
				{
					handlerLength[syncObjectCache] = nextPropStore[syncObjectCache];
					EditStub(7682, syncObjectCache, handlerLength[syncObjectCache]);
				}
			}
		}

		/// <summary>
		/// All five groups always run, because each result is folded in only after its method has
		/// been called. The result is true only if every group passes. For example, if ShowResource
		/// fails, GenerateBitmap, PublishDialog and SelectSelection still run and the return value
		/// is false.
		/// </summary>
		public override bool SortOptions(FormSite nextPropStore)
		{
			bool syncObjectCache = GenerateStub(nextPropStore);
			// The form !check ? false : acc calls check first and only then clears the flag, so
			// there is no short-circuit.
			syncObjectCache = !ShowResource(nextPropStore) ? false : syncObjectCache;
			syncObjectCache = !GenerateBitmap(nextPropStore) ? false : syncObjectCache;
			syncObjectCache = !PublishDialog(nextPropStore) ? false : syncObjectCache;
			syncObjectCache = !SelectSelection(nextPropStore) ? false : syncObjectCache;
			return syncObjectCache;
		}

		/// <summary>
		/// Checks the main-input and output fields. Each call gets the odd number one above its
		/// setter's number, a label and the current value. The helper depends on type:
		/// GenerateCommand for int arrays, QuotePage for float arrays, RebuildTemplate for enums as
		/// int, JoinLine for bools, RemoveDisk for bool arrays and CopyForm for uint arrays.
		/// </summary>
		private bool GenerateStub(FormSite nextPropStore)
		{
			bool activeManager = GenerateCommand(nextPropStore, 7603, "monitor section main input route", firstSession);
			activeManager = !QuotePage(nextPropStore, 7605, "monitor section main input trim", variableDisposed) ? false : activeManager;
			activeManager = !RebuildTemplate(nextPropStore, 7607, "monitor section main input select", (int)previousKeywords) ? false : activeManager;
			activeManager = !GenerateCommand(nextPropStore, 7609, "monitor section insert a return route", syncObjectList) ? false : activeManager;
			activeManager = !JoinLine(nextPropStore, 7611, "monitor section insert a in", pathID) ? false : activeManager;
			activeManager = !JoinLine(nextPropStore, 7613, "monitor section stereo to main", filterMap) ? false : activeManager;
			activeManager = !JoinLine(nextPropStore, 7615, "monitor section alt to main", containerLength) ? false : activeManager;
			activeManager = !GenerateCommand(nextPropStore, 7617, "monitor section main tone source route", keywordsSet) ? false : activeManager;
			activeManager = !RemoveDisk(nextPropStore, 7619, "monitor section tone to main enable", currentName) ? false : activeManager;
			activeManager = !RemoveDisk(nextPropStore, 7621, "monitor section tone to main mute", parentColor) ? false : activeManager;
			activeManager = !GenerateCommand(nextPropStore, 7623, "monitor section insert b return route", rootTimer) ? false : activeManager;
			activeManager = !JoinLine(nextPropStore, 7625, "monitor section insert b in", containerInstance) ? false : activeManager;
			activeManager = !CopyForm(nextPropStore, 7627, "monitor section output delay", keywordsID) ? false : activeManager;
			activeManager = !QuotePage(nextPropStore, 7629, "monitor section output trim", activeOutput) ? false : activeManager;
			return activeManager;
		}

		/// <summary>
		/// Starts with surround trim (childSession, 7647), then the stereo return switches and both
		/// ConnectionSet selections.
		/// </summary>
		private bool PublishDialog(FormSite nextPropStore)
		{
			bool wrapperDisposed = QuotePage(nextPropStore, 7647, "monitor section surround trim", childSession);
			wrapperDisposed = !JoinLine(nextPropStore, 7651, "monitor section stereo return enable", windowHandle) ? false : wrapperDisposed;
			wrapperDisposed = !JoinLine(nextPropStore, 7653, "monitor section stereo invert left", @lock) ? false : wrapperDisposed;
			wrapperDisposed = !JoinLine(nextPropStore, 7655, "monitor section stereo lr reverse", sessionHeader) ? false : wrapperDisposed;
			wrapperDisposed = !JoinLine(nextPropStore, 7657, "monitor section stereo mono state", parentCategory) ? false : wrapperDisposed;
			wrapperDisposed = !RebuildTemplate(nextPropStore, 7659, "monitor section stereo mono from", (int)variableInitialized) ? false : wrapperDisposed;
			wrapperDisposed = !RebuildTemplate(nextPropStore, 7661, "monitor section stereo mono to", (int)categoryHeader) ? false : wrapperDisposed;
			return wrapperDisposed;
		}

		/// <summary>
		/// Checks only the afl route and trim, which EditStream resets.
		/// </summary>
		private bool ShowResource(FormSite nextPropStore)
		{
			bool validHex = GenerateCommand(nextPropStore, 7631, "monitor section afl input route", addressInitialized);
			validHex = !QuotePage(nextPropStore, 7633, "monitor section afl input trim", nodeLength) ? false : validHex;
			return validHex;
		}

		/// <summary>
		/// Checks the pfl fields. 7639 comes before 7641 to follow the setter numbers 7638 and
		/// 7640.
		/// </summary>
		private bool GenerateBitmap(FormSite nextPropStore)
		{
			bool terminalServer = GenerateCommand(nextPropStore, 7635, "monitor section pfl input route", captionCount);
			terminalServer = !QuotePage(nextPropStore, 7637, "monitor section pfl input trim", syncObjectToken) ? false : terminalServer;
			terminalServer = !GenerateCommand(nextPropStore, 7639, "monitor section pfl monitor input route", urlList) ? false : terminalServer;
			terminalServer = !RebuildTemplate(nextPropStore, 7641, "monitor section pfl input select", (int)handlerCount) ? false : terminalServer;
			terminalServer = !JoinLine(nextPropStore, 7643, "monitor section pfl mono", rootSession) ? false : terminalServer;
			terminalServer = !QuotePage(nextPropStore, 7645, "monitor section pfl output level", parentLock) ? false : terminalServer;
			return terminalServer;
		}

		/// <summary>
		/// Checks the alt fields in ascending order, then ends with the alt stereo return (7649),
		/// whose setter number 7648 is lower than the rest of this group.
		/// </summary>
		private bool SelectSelection(FormSite nextPropStore)
		{
			bool sharedService = GenerateCommand(nextPropStore, 7663, "monitor section alt monitor input route", dataDisposed);
			sharedService = !RebuildTemplate(nextPropStore, 7665, "monitor section alt input select", (int)colorCollection) ? false : sharedService;
			sharedService = !JoinLine(nextPropStore, 7667, "monitor section alt mono", parentFilter) ? false : sharedService;
			sharedService = !JoinLine(nextPropStore, 7669, "monitor section stereo to alt", nameLength) ? false : sharedService;
			sharedService = !GenerateCommand(nextPropStore, 7671, "monitor section alt tone source route", outputEnabled) ? false : sharedService;
			sharedService = !RemoveDisk(nextPropStore, 7673, "monitor section tone to alt enable", managerInitialized) ? false : sharedService;
			sharedService = !RemoveDisk(nextPropStore, 7675, "monitor section tone to alt mute", currentColor) ? false : sharedService;
			sharedService = !GenerateCommand(nextPropStore, 7677, "monitor section alt return route", activeFont) ? false : sharedService;
			sharedService = !JoinLine(nextPropStore, 7679, "monitor section alt insert in", namesID) ? false : sharedService;
			sharedService = !CopyForm(nextPropStore, 7681, "monitor section alt output delay", propStore) ? false : sharedService;
			sharedService = !QuotePage(nextPropStore, 7683, "monitor section alt output trim", handlerLength) ? false : sharedService;
			sharedService = !GenerateCommand(nextPropStore, 7649, "monitor section alt stereo return", pathCollection) ? false : sharedService;
			return sharedService;
		}
	}
}
