using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ControlSurfaceInfo
{
	public class ActivitySettings
	{
		private static SeverityTraceSource tileTraceSource = new SeverityTraceSource("TileInfo", true);
		
		
		public event Action InitializationComplete;
		private bool firstCall = false;
		public delegate ClientEventArgs PartitionInvoker(TileValueEventArgs tile);
		
		
		private readonly Dictionary<int, ClientEventArgs> tilesDisplay = new Dictionary<int, ClientEventArgs>();
		private readonly object tilesLock = new object();
		
		private readonly Dictionary<TileType, PartitionInvoker> tileInitializers = new Dictionary<TileType, PartitionInvoker>();
		
		public ActivitySettings()
		{
		   AddUiCommand();
		   // Touching the singleton builds DockingPaneSettings, and with it the "TileTestMode"
		   // function, before this class registers its commands.
		   Singleton<DockingPaneSettings>.Instance.ReduceGroup(); //So the two are separated.
		}
		
		
		/// <summary>
		/// The first initializer registered for a type wins; later ones for the same type are
		/// dropped silently. Locked because reports may be read on another thread.
		/// </summary>
		public void UncheckAction(TileType tileType, PartitionInvoker partitionInvoker)
		{
			lock(tilesLock)
			{
				if(!tileInitializers.ContainsKey(tileType))
				{
					
					tileInitializers.Add(tileType, partitionInvoker);
				}
			}
		}
		
		private void AddUiCommand()
		{
			DatabaseSite tileConfigSite = new DatabaseSite("TIleinfo", "Tile info diagnostics");
			tileConfigSite.SelectIcon(new ToolbarOptions("MONitor", "Assign the tile monitor", TileMonitor));
			tileConfigSite.SelectIcon(new ToolbarOptions("SHOW", "Show the tile list", TileShow));
			Singleton<DatabaseScope>.Instance.ConnectStore(tileConfigSite);
		}

		private void TileMonitor()
		{
			ShowDevice();
		}

		private void TileShow()
		{
			// Reads tilesDisplay under tilesLock since the task may be adding to it. The header
			// prints once, before the tiles.
			lock(tilesLock)
			{
				Console.WriteLine("TileId  BayIndex");
				foreach(KeyValuePair<int, ClientEventArgs> kvPair in tilesDisplay)
				{
					Console.WriteLine("{0,-8} {1,-10}", kvPair.Key, kvPair.Value.BatchBuildTemplate);
				}
			}
		}
		
		public void ShowDevice()
		{
			EventAssignerControl
				tilesInformationMonitorDisplay = new EventAssignerControl(
					"Tile Information Monitor", AssignerRegularity.RegularOutputButton, 0, 0
				); //0: partition index, 0: TileTiD
			
			tilesInformationMonitorDisplay.DisplayChanged += this.SaveStub; //Added so can get display from device.
			Assigner.TheAssigner.AssignByName(tilesInformationMonitorDisplay, "Tile Information", AssignerRegularity.RegularOutputButton, 0, 0, AssignerFunctionLocation.ControlRoomMenu);

		}

		/// <summary>
		/// Device updates are handed to a task so the caller's thread is not held while the tile
		/// list is processed under the lock.
		/// </summary>
		private void SaveStub(object queryID, ValueEventArgs activeFont )
		{
			// create an asynchronous task to avoid blocking calling thread while processing
			Task.Factory.StartNew(CheckAndAddTilesTask, activeFont);
		}
		/// <summary>
		/// Runs on a task-pool thread; tilesLock serialises overlapping device reports so a tile
		/// cannot be set up twice.
		/// </summary>
		private void CheckAndAddTilesTask(object queryID)
		{
			// This try - finally is to ensure we send a "DONE" so the tribe knows we are done and doesn't send us more.
			try
			{
				CommandTableAspectToken.UncheckRegistry("CheckAndAddTilesTask");
				
				
				lock(tilesLock)
				{
					TileListValueEventArgs tvea = queryID as TileListValueEventArgs;
					if(tvea != null)
					{
						tileTraceSource.TraceEvent(TraceEventType.Information, 0, "CHECKING FOR TILES....");
						// InitializationComplete fires only once, on the first device report, even
						// if that report holds no tiles; handlers run while tilesLock is held.
						if (!firstCall)
						{
							if(InitializationComplete != null)
							{
								InitializationComplete();
							}
							firstCall = true;
						}
						bool madeNewAssignments = false;
						// A tile is set up once per ID; a tile with no registered initializer, or
						// whose initializer returned null, is retried on every later report.
						foreach (TileValueEventArgs incomingTva in tvea.TileList)
						{
							//If this Tile already described in tilesDictionary, don't convert it.
							//Return current value.
							if (!tilesDisplay.ContainsKey(incomingTva.TileId))
							{
								// look the tile type and invoke the proper TileInitializer to create the tile object
								if(tileInitializers.ContainsKey(incomingTva.TileType))
								{
									tileTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Configuring tile ID:{0} Type:{1}...", incomingTva.TileId, incomingTva.TileType);
									// static initializer method returning a new tileInitializer
									ClientEventArgs newTileInitializer = tileInitializers[incomingTva.TileType].Invoke( incomingTva );
									if( newTileInitializer != null )
									{
										// add this tileInitializer to the tileDictionary so we don't reconfigure it during the next CheckAndAddTiles
										tilesDisplay.Add(incomingTva.TileId, newTileInitializer);
									}
									else
									{
										tileTraceSource.TraceEvent(TraceEventType.Error, 0, "Configuring tile ID:{0} Type:{1} failed.", incomingTva.TileId, incomingTva.TileType);
									}
								}
								else
								{
									tileTraceSource.TraceEvent(TraceEventType.Verbose, 0, "No method registed to configure tile Type:{0}", incomingTva.TileType);
								}
							}
							else
							{
								// madeNewAssignments is set only when an already known tile
								// appears again; tiles set up in this pass leave it false.
								tileTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Tile ID:{0} Type{1} returns.", incomingTva.TileId, incomingTva.TileType);
								madeNewAssignments = true;
							}
						}
						if(madeNewAssignments)
						{
							Assigner.TheAssigner.RemakeRemoteAssignmentsForLocation(ServerLocation.Server);
						}
						tileTraceSource.TraceEvent(TraceEventType.Information, 0, "TILE CHECKING DONE.");
					}
				}
			}
			catch(Exception e)
			{
				tileTraceSource.TraceEvent(TraceEventType.Error, 0, "CheckAndAddTilesTask {0}", e);
			}
			finally
			{
				// This try - finally is to ensure we send a "DONE" so the tribe knows we are done and doesn't send us more.
				CommandTableAspectToken.ShowDevice();
			}
		}
	}//class

}//namespace
