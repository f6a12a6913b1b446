/*
 * Keeps the settings of a three-band compressor: routing, read and write group indices, two
 * crossover values, and one CommandSet per band in activeLock. Each setter stores its value under
 * the uriCache lock and passes it on with a fixed code; the per-band setters also pass the band
 * index. InsertDeployment reports every value with a label under the setter's code plus one.
 * IncreaseSelection packs everything into one record for sessionCache. reasonID selects which
 * input node serves as the sidechain, and CommandSet holds one band's eight floats with their
 * defaults.
 */
using System.Collections.Generic;

namespace AudioEngine
{
	/// <summary>
	/// A Multiband Compressor.
	/// </summary>
	public sealed class DeviceInfo: ProcessService, ToolboxDesigner, OutlineContext
	{
		/// <summary>
		/// How many bands this compressor has.
		/// </summary>
		public const int nodeSet = 3;
		
		#region "Construction/Destruction"
		/// <summary>
		/// Create object.
		/// </summary>
		public DeviceInfo(XmlFileFactory queryID, int activeFont): base(queryID, activeFont, ReplaceStub(activeFont))
		{
			// nodeSet sizes activeLock, the icon list built by ReplaceStub, and the per-band
			// loops, so changing it changes the record layout. activeLock must be filled before
			// QuoteServer runs, because QuoteServer indexes activeLock[0] to activeLock[2].
			for (int i = 0; i < nodeSet; ++i)
				activeLock.Add(new CommandSet());

			// cancelList is the code that IncreaseNetwork uses for routing, with index 0 for the
			// main input and index 1 for the sidechain.
			cancelList = 4406;
			// SavePartition adds ExtractTeltanex to these two bases, so each instance gets its own
			// node number per connection side.
			urlAvailable = 10944;
			rootWindow = 11008;
			
			QuoteServer();
		}

		/// <summary>
		/// Gives each band its own id inside a block of nodeSet ids per instance; for example,
		/// activeFont 2 yields 6, 7 and 8. It must be static because it is called in the
		/// base-constructor argument list.
		/// </summary>
		private static List<XmlFileContext> ReplaceStub(int queryID)
		{
			var result = new List<XmlFileContext>();
			
			int componentID = queryID * nodeSet;
			
			for (int i = 0; i < nodeSet; ++i)
				result.Add(new XmlFileContext(MetaTemplate.FilterMultiBandCompIcon, componentID + i));
		
			return result;
		}
		
		#endregion //Construction/Destruction
		
		#region "Operations"
		
		/// <summary>
		/// Resets the global fields and every band to their defaults, and sends nothing. Setting
		/// reasonID to false means the main input also serves as the sidechain.
		/// </summary>
		public override void QuoteServer()
		{
			windowHandle = 0;
			containerSet = 0;
			filterDisposed = (uint)ExtractTeltanex;
			wrapperEnabled = (uint)ExtractTeltanex;
			cancelCount = false;
			filterLength = 0.1f;
			queryToken = 0.4f;
			childHandler = -1;
			reasonID = false;
			
			for (int c = 0; c < nodeSet; ++c)
				activeLock[c].ExtractTextFile();
		}

		public override void IncreaseSelection()
		{
			lock(uriCache)
			{
				// The header values come first, then eight floats per band starting with band 0,
				// so three bands add 24 floats. The sidechain slot holds DeleteTemplate's choice.
				PageProvider writer = PageProvider.ReplaceDeployment(4400, 8192);
				
				writer.ExtractPackage(ExtractTeltanex);
				writer.DeployAspect(pathCache);
				writer.DeployAspect(cancelCount);
				writer.ExtractPackage(windowHandle);
				writer.ExtractPackage(DeleteTemplate());
				writer.ResolveFile(filterDisposed);
				writer.ResolveFile(wrapperEnabled);
				writer.SearchMenu(filterLength);
				writer.SearchMenu(queryToken);
				writer.ExtractPackage(childHandler);

				for (int i = 0; i < nodeSet; ++i)
				{
					writer.SearchMenu(activeLock[i].SearchComponent);
					writer.SearchMenu(activeLock[i].UncheckRegistry);
					writer.SearchMenu(activeLock[i].ShowDevice);
					writer.SearchMenu(activeLock[i].SaveStub);
					writer.SearchMenu(activeLock[i].ReplaceToolbar);
					writer.SearchMenu(activeLock[i].SortVector);
					writer.SearchMenu(activeLock[i].ClearPlugin);
					writer.SearchMenu(activeLock[i].QuoteStub);
				}
				
				writer.CloseEmulator();
				
				sessionCache.QuoteDeployment(writer, false);
			}
		}
		#endregion //Operations
		
		#region "Properties"
		
		public override int EditAssembly { get { return 2; } }
		public override int DisconnectDomain { get { return 2; } }
		
		/// <summary>
		/// Set the link index.
		/// </summary>
		/// <param name="queryID">The self-node, or target of the connection</param>
		/// <param name="activeFont">The Node it is connected to</param>
		public override void UpdateOutline(int queryID, int activeFont)
		{
			lock(uriCache)
			{
				// Side 0 is sent as routing index 0 and, while no separate sidechain is chosen, is
				// resent as index 1. Side 1 is sent only while reasonID selects it. For example,
				// with reasonID true, UpdateOutline(1, 5) sends 5 as index 1; with reasonID false
				// it only stores 5.
				if (queryID == 0)
				{
					windowHandle = activeFont;
					IncreaseNetwork(cancelList, 0, windowHandle);
					
					if (!reasonID)
						ExitSymbol();
				}
				else if (queryID == 1)
				{
					containerSet = activeFont;

					if (reasonID)
						ExitSymbol();
				}
			}
		}
		
		/// <summary>
		/// Get the self-node, or target of the connection.
		/// </summary>		
		public override int FreeConfig(int queryID)
		{
			// A side other than 0 or 1 reads as 0.
			int node = 0;
			lock(uriCache)
			{
				if (queryID == 0)
					node = windowHandle;
				else if (queryID == 1)
					node = containerSet;				
			}
			return node;
		}

		public override int SavePartition(int queryID)
		{
			// Only side 0 takes urlAvailable; side 1 and any other value take rootWindow, each
			// offset by ExtractTeltanex.
			int offset = (queryID == 0) ? urlAvailable : rootWindow;

			return offset + (int)ExtractTeltanex;
		}

		/// <summary>
		/// Takes no lock itself; callers reach it while already holding uriCache.
		/// </summary>
		private int DeleteTemplate()
		{
			return reasonID ? containerSet : windowHandle;
		}
		
		/// <summary>
		/// Sends the selected sidechain node as routing index 1 under cancelList.
		/// </summary>
		private void ExitSymbol()
		{
			lock(uriCache)
				IncreaseNetwork(cancelList, 1, DeleteTemplate());
		}
		
		public bool ListNetwork
		{
			set
			{
				lock(uriCache)
				{
					cancelCount = value;
					OrderTextFile(4404, cancelCount);
				}
			}
		}
		public uint ChangeCondition
		{
			set
			{
				lock(uriCache)
				{
					filterDisposed = value;
					ProcessProcess(4428, filterDisposed);
				}
			}
		}
		public uint UpdateMethod
		{
			set
			{
				lock(uriCache)
				{
					wrapperEnabled = value;
					ProcessProcess(4430, wrapperEnabled);
				}
			}
		}
		public float ShowStore
		{
			set
			{
				lock(uriCache)
				{
					filterLength = value;
					CloseTeltanex(4408, filterLength);
				}
			}
		}
		public float OpenActivity
		{
			set
			{
				lock(uriCache)
				{
					queryToken = value;
					CloseTeltanex(4410, queryToken);
				}
			}
		}
		public int AllocateMemory
		{
			set
			{
				lock(uriCache)
				{
					childHandler = value;
					IncreaseBitmap(4432, childHandler);
				}
			}
		}
		/// <summary>
		/// Every assignment resends the sidechain route, even when the value is unchanged.
		/// </summary>
		public bool OpenNetwork
		{
			set
			{
				lock(uriCache)
				{
					reasonID = value;
					ExitSymbol();
				}
			}
		}
				
		/// <summary>
		/// Set threshold in dBFS.
		/// </summary>
		public void ViewProject(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				// queryID is the band number, 0 to nodeSet - 1. Any other value makes the List
				// indexer throw ArgumentOutOfRangeException before anything is stored or sent.
				// Each band setter uses its own even code, from 4412 to 4426.
				activeLock[queryID].SearchComponent = activeFont;
				DisposeQueue(4412, queryID, activeLock[queryID].SearchComponent);
			}
		}
		
		/// <summary>
		/// Set ratio.
		/// </summary>
		public void ListQueue(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				// The stored value is read back from the band and sent together with the band
				// index.
				activeLock[queryID].UncheckRegistry = activeFont;
				DisposeQueue(4414, queryID, activeLock[queryID].UncheckRegistry);
			}
		}
		
		/// <summary>
		/// Set attack in dB/s.
		/// </summary>
		public void EnableBookmark(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].ShowDevice = activeFont;
				DisposeQueue(4416, queryID, activeLock[queryID].ShowDevice);
			}
		}
		
		/// <summary>
		/// Set Release in dB/s.
		/// </summary>
		public void InsertAddin(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].SaveStub = activeFont;
				DisposeQueue(4418, queryID, activeLock[queryID].SaveStub);
			}
		}
		
		/// <summary>
		/// Set knee 1 in dBFS.
		/// </summary>
		public void RegisterProcess(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].ReplaceToolbar = activeFont;
				DisposeQueue(4420, queryID, activeLock[queryID].ReplaceToolbar);
			}
		}
		
		/// <summary>
		/// Set knee 2 in dBFS.
		/// </summary>
		public void SaveDeployment(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].SortVector = activeFont;
				DisposeQueue(4422, queryID, activeLock[queryID].SortVector);
			}
		}
		
		/// <summary>
		/// Set maximum gain reduction in dB.
		/// </summary>
		public void ReplaceSymbol(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].ClearPlugin = activeFont;
				DisposeQueue(4424, queryID, activeLock[queryID].ClearPlugin);
			}
		}
		
		/// <summary>
		/// Set make-up gain in dB.
		/// </summary>
		public void RegisterResource(int queryID, float activeFont)
		{
			lock(uriCache)
			{
				activeLock[queryID].QuoteStub = activeFont;
				DisposeQueue(4426, queryID, activeLock[queryID].QuoteStub);
			}
		}

		public override bool InsertDeployment()
		{
			bool success = true;
			
			// The && chain stops at the first call that returns false. Both routes share code 4407
			// and are told apart by the index pair 0,0 or 1,1.
			success = success && OpenPackage(4403, "Multi-Band Comp used", pathCache);
			success = success && OpenPackage(4405, "Multi-Band Comp inState", cancelCount);
			success = success && SaveImage(4407, "Multi-Band Comp main input route", 0, 0, windowHandle);
			success = success && SaveImage(4407, "Multi-Band Comp sidechain input route", 1, 1, DeleteTemplate());
			success = success && EditComponent(4429, "Multi-Band Comp read group", filterDisposed);
			success = success && EditComponent(4431, "Multi-Band Comp write group", wrapperEnabled);
			success = success && GenerateMethod(4409, "Multi-Band Comp low freq", filterLength);
			success = success && GenerateMethod(4411, "Multi-Band Comp high freq", queryToken);
			success = success && CopyPath(4433, "Multi-Band Comp sc listen band", childHandler);

			// Bands are reported in order, each with all eight values, and the band number is
			// passed as both index arguments.
			for (int b = 0; b < nodeSet; ++b)
			{
				success = success && CloseComponent(4413, "Multi-Band Comp threshold", b, b, activeLock[b].SearchComponent);
				success = success && CloseComponent(4415, "Multi-Band Comp ratio", b, b, activeLock[b].UncheckRegistry);
				success = success && CloseComponent(4417, "Multi-Band Comp attack", b, b, activeLock[b].ShowDevice);
				success = success && CloseComponent(4419, "Multi-Band Comp release", b, b, activeLock[b].SaveStub);
				success = success && CloseComponent(4421, "Multi-Band Comp knee1", b, b, activeLock[b].ReplaceToolbar);
				success = success && CloseComponent(4423, "Multi-Band Comp knee2", b, b, activeLock[b].SortVector);
				success = success && CloseComponent(4425, "Multi-Band Comp maxGR", b, b, activeLock[b].ClearPlugin);
				success = success && CloseComponent(4427, "Multi-Band Comp make-up", b, b, activeLock[b].QuoteStub);
			}
			
			return success;
		}

		#endregion //Properties
		
		#region "Fields"
		
		readonly int cancelList;
		readonly int urlAvailable;
		readonly int rootWindow;
		
		int windowHandle;	//Main input node
		int containerSet;		//Sidechain input node
		uint filterDisposed;	//readIndex
		uint wrapperEnabled;	//writeIndex
		bool cancelCount;
		float filterLength;
		float queryToken;
		
		readonly List<CommandSet> activeLock = new List<CommandSet>();
		int childHandler;	//Sidechain listen band
		bool reasonID;
		
		#endregion
	}
	
	/// <summary>
	/// Holds one band's eight floats. Each property reads and writes one private field, but the
	/// field names differ from the property names; for example, SortVector uses uriCache. That
	/// float has nothing to do with the uriCache object DeviceInfo locks on.
	/// </summary>
	class CommandSet
	{
		#region "Construction/Destruction"
				
		public CommandSet()
		{
			ExtractTextFile();
		}

		#endregion

		#region "Properties"
		
		public float SearchComponent { get { return queryID; } set { queryID = value; } }
		public float UncheckRegistry { get { return activeFont; } set { activeFont = value; } }
		public float ShowDevice { get { return sessionCache; } set { sessionCache = value; } }
		public float SaveStub { get { return uriHandle; } set { uriHandle = value; } }
		public float ReplaceToolbar { get { return pathCache; } set { pathCache = value; } }
		public float SortVector { get { return uriCache; } set { uriCache = value; } }
		public float ClearPlugin { get { return previousHandler; } set { previousHandler = value; } }
		public float QuoteStub { get { return activePropStore; } set { activePropStore = value; } }
	
		#endregion
		
		/// <summary>
		/// Sets UncheckRegistry to 1.01, ShowDevice and SaveStub to 0.5, and all other fields to 0.
		/// The constructor runs it once, and DeviceInfo.QuoteServer runs it again for every band.
		/// </summary>
		public void ExtractTextFile()
		{
			queryID = 0;
			activeFont = 1.01f;
			sessionCache = 0.5f;
			uriHandle = 0.5f;
			pathCache = 0;
			uriCache = 0;
			previousHandler = 0;
			activePropStore = 0;
		}

		float queryID;
		float activeFont;

		#region "Fields"
		
		float sessionCache;
		float uriHandle;
		float pathCache;
		float uriCache;
		float previousHandler; //Maximum gain reduction
		float activePropStore;
		
		#endregion
	}
}
