using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;          // Used by lambda expression
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using GraphicsAssigner;
using PRIRORA.UIConfig;
using Options;

namespace FrontPanel.Shared
{
	/// <summary>
	/// This class manages the querying of channels/QM levels, which will determine the function available to users on the control panel displays.
	/// </summary>
	public class BookmarkContext : Singleton<BookmarkContext>, QueueSet, MenuTable
	{
		///<summary>
		/// Delegate used to send new Query parameters.
		/// </summary>
		public delegate void DiskScope(AssignerRegularity regularity, int regular, int tileId, TextFileTree queryData);

		/// <summary>
		/// Trace source shared by all instances; its name is what trace listeners filter on.
		/// </summary>
		private static readonly SeverityTraceSource firstMessage = new SeverityTraceSource("QueryManager", true);

		#region Fields
		private DeploymentConverter namesCollection;
		private RegularAndRegularity lockInitialized;
		private int containerEnabled;
		private QueryMode keywordsInstance;
		/// <summary>
		/// Volatile, and read by CleanAction and FindView to suppress unquery and empty-result
		/// handling while a query is being set up or when the query mode is None.
		/// </summary>
		private volatile bool nextUrl;
		private readonly Dictionary<AssignerRegularity, QueryMode> nextContainer;
		private readonly Dictionary<AssignerRegularity, ShowMode> cancelMap;
		private readonly ControlStack optionsToken;
		private TextFileTree userDataSet;
		private bool optionsMap;
		private readonly AutoEventAssignerControl containerSet;
		private readonly AssistantList windowLength;
		private readonly TeltanexSite dataToken;
		/// <summary>
		/// Build group functions keyed by type and number; registration uses Add, so registering
		/// the same pair twice throws.
		/// </summary>
		private readonly Dictionary<RegularAndRegularity, DisableableAssignerFunction> addressInstance = new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();
		/// <summary>
		/// Query state functions keyed the same way as the build group functions, filled by
		/// Navigate.
		/// </summary>
		private readonly Dictionary<RegularAndRegularity, DisableableAssignerFunction> lastOptions = new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();
		#endregion

		/// <summary>
		/// This event is raised whenever a query operation is started and we want to show that a query
		/// operation is in progress.
		/// </summary>
		public event MenuEditor filterSet;
		public event ComponentSet generatorToken;
		/// <summary>
		/// This event indicates that we are removing all current Query data; usually for a pattern change.
		/// </summary>
		public event AddinSet idDisposed;

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public BookmarkContext()
		{
			nextContainer = new Dictionary<AssignerRegularity, QueryMode>();
			cancelMap = new Dictionary<AssignerRegularity, ShowMode>();
			optionsToken = new ControlStack();

			dataToken = new TeltanexSite("QueryManager.QueryState", AssignerRegularity.Pod, 0, 0);
			containerSet = new AutoEventAssignerControl("QueryManager.QueriedPathLabel", AssignerRegularity.Pod, 0, 0);
			// Each time the function shown on the path label changes, the label text is rewritten.
			containerSet.DisplayChanged += ReplaceControl;
			windowLength = new AssistantList("QueryManager.QueriedPathLabelFunc", AssignerRegularity.Pod, 0, 0, "");

			namesCollection = new DeploymentConverter();
			// Registers this instance with the control surface layout before any query can start.
			DeviceServerLayout.Instance.ProcessPane(this);
		}
		#endregion

		#region Implementation of QueueSet
		/// <summary>
		/// Stores the query mode to use for the given type of function.
		/// </summary>
		/// <param name="regularity">The type of function</param>
		/// <param name="regular">The query mode to use</param>
		public void ResolvePackage(AssignerRegularity regularity, QueryMode regular)
		{
			nextContainer[regularity] = regular;
		}
		#endregion


		#region Implementation of MenuTable
		/// <summary>
		/// Stores the show mode to use for the given type of function.
		/// </summary>
		/// <param name="regularity">The type of function</param>
		/// <param name="regular">The show mode to use</param>
		public void RegisterRegistry(AssignerRegularity regularity, ShowMode regular)
		{
			cancelMap[regularity] = regular;
		}
		#endregion

		private QueryMode TestBitmap(AssignerRegularity regularity)
		{
			// A type with no stored query mode falls back to None, which turns the query LED off.
			return  nextContainer.EnablePane(regularity, QueryMode.None);
		}

		internal ShowMode DisableAction(AssignerRegularity regularity)
		{
			// A type with no stored show mode falls back to Horizontal.
			return cancelMap.EnablePane(regularity, ShowMode.Horizontal);
		}

		private PackageManager BatchBuildLine(RegularAndRegularity regularAndRegularity)
		{
			return addressInstance.EnablePane(regularAndRegularity, null) as PackageManager;
		}

		private ToolboxInfo EnableBookmark(RegularAndRegularity regularAndRegularity)
		{
			return lastOptions.EnablePane(regularAndRegularity, null) as ToolboxInfo;
		}

		

		/// <summary>
		/// The function displayed for the query path is replaced, so we need to update the displayed query path.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Args</param>
		private void ReplaceControl(object sender, ValueEventArgs e)
		{
			NameDisplayValueEventArgs displayNameEventArgs = e as NameDisplayValueEventArgs;
			// Event args of any other type give the text "Unknown" rather than an empty label.
			string displayName = (displayNameEventArgs == null ? "Unknown" : displayNameEventArgs.LongName);
			TextValueEventArgs eventArgs = new TextValueEventArgs(displayName);
			windowLength.DisposeContext(eventArgs, false);
		}

		public void OpenOptions()
		{
			optionsToken.QuoteReference(ShowMode.Vertical);
		}

		/// <summary>
		/// Use the Query QueryMode to determine what to the meters and build groups show 
		/// </summary>
		/// <param name="regularAndRegularity">Regularity and number of Fader to use to query</param>
		/// <param name="regular">ID of the tile</param>
		public void ReduceCommand(RegularAndRegularity regularAndRegularity, int regular)
		{
			PackageManager qCountingfunction = BatchBuildLine(regularAndRegularity);
			// Only functions registered through ReplaceDialog can be queried; anything else is
			// logged and ignored.
			if(qCountingfunction == null)
			{
				firstMessage.TraceEvent(TraceEventType.Error, 0, "Unable to retrieve QueryFunction for {0} {1}",
										regularAndRegularity.Regularity, regularAndRegularity.Regular);
				return;
			}

			QueryMode activeManager = TestBitmap(qCountingfunction.Regularity);
			ShowMode wrapperDisposed = DisableAction(qCountingfunction.Regularity);
			// A query started from this overload never makes the route select flash.
			optionsMap = false;

			ReduceCommand(regularAndRegularity, regular, activeManager, wrapperDisposed);
		}

		/// <summary>
		/// Use the Query QueryMode to determine what Meters and build groups show 
		/// </summary>
		/// <param name="regularAndRegularity">Regularity and number of Fader to use to query</param>
		/// <param name="regular">ID of the tile</param>
		/// <param name="activeManager">Query mode to use for this query</param>
		/// <param name="wrapperDisposed">How the user operating the control is working.</param>
		public void ReduceCommand(RegularAndRegularity regularAndRegularity, int regular, QueryMode activeManager, ShowMode wrapperDisposed, bool firstName = false)
		{
			firstMessage.TraceEvent(TraceEventType.Verbose, 0, "Querying function {0} {1} in {2} {3}",
				                    regularAndRegularity.Regularity, regularAndRegularity.Regular, activeManager, wrapperDisposed);
			
			bool queryInProgress = false;
			
			dataToken.DisposeContext(BoolValueEventArgs.True);
			// Set before the old query is cleared, so a None-mode query ignores unquery events
			// during the clear-down.
			nextUrl = (activeManager == QueryMode.None);

			// At most one query is active: starting a new one first clears the old one and reports
			// it in the started event.
			if(lockInitialized != null)
			{
				// An older Query is in progress - clear it down first
				queryInProgress = true;
				firstMessage.TraceEvent(TraceEventType.Verbose, 0, "Clear down the old query");
				InsertOptions();
			}
			lockInitialized = regularAndRegularity;
				
			PackageManager activeQueryManager = BatchBuildLine(regularAndRegularity);
			ToolboxInfo activeQueryState = EnableBookmark(regularAndRegularity);
			containerEnabled = regular;
			keywordsInstance = activeManager;
			optionsMap = firstName;

			// Active Query
			LedColourType ledColour = activeManager == QueryMode.None ? LedColourType.ForcedOff : LedColourType.Orange;
			// These two lookups give null for an unregistered pair, so the caller must pass a
			// registered pair or this throws.
			activeQueryManager.SetBaseColour(ledColour);

			// Get the state object for the new QM function first
			nextUrl = false;
			activeQueryState.ReduceCommand();

			// And indicate that we want to query
			activeQueryManager.ReduceCommand();

			// Update the displayed path and send the changed event to any potential listeners
			var moveToTarget = new RegularAndRegularity(activeQueryManager.Regularity, activeQueryManager.Regular);
			// FindView is the callback that receives the routing data for this path.
			namesCollection.QuoteReference(moveToTarget, FindView);

			// The handler is copied to a local so a listener unsubscribing on another thread
			// cannot null it between the check and the call.
			MenuEditor dataSQ = filterSet;
			if(dataSQ != null)
			{
				var dataTraversal = new DirectoryDictionary(containerEnabled, queryInProgress, activeManager, wrapperDisposed);
				dataSQ(dataTraversal);
			}

			// Indicated we are querying at the desk
			Assigner.TheAssigner.AssignByName(containerSet, "PathLabel", regularAndRegularity.Regularity, regularAndRegularity.Regular, 0, AssignerFunctionLocation.Server);

			// And tell the control surface
			DeviceServerLayout.Instance.ExtractClient(containerEnabled, true);
		}

		public void EditEmulator()
		{
			// With no active query there is nothing to refresh.
			if(lockInitialized == null)
			{
				return;
			}
			namesCollection.InsertSymbol();
		}

		#region Query processes

		private void InsertOptions()
		{
			if(lockInitialized == null)
			{
				firstMessage.TraceEvent(TraceEventType.Information, 0, "No Query in progress");
				return;
			}

			// Both functions are cleared before the path lookup is dropped, and lockInitialized is
			// reset last, because the lookups depend on it.
			PackageManager activeQueryManager = BatchBuildLine(lockInitialized);
			activeQueryManager.CleanAction();

			ToolboxInfo activeQueryState = EnableBookmark(lockInitialized);
			activeQueryState.CleanAction();

			namesCollection.DisableWindow();
			lockInitialized = null;
		}

		/// <summary>
		/// Ends the query in progress.
		/// </summary>
		public void CleanAction()
		{
			firstMessage.TraceEvent(TraceEventType.Information, 0, "Unquery");
			if(lockInitialized == null)
			{
				firstMessage.TraceEvent(TraceEventType.Information, 0, "No Query in progress");
				return;
			}

			// While nextUrl is set, unquery requests are dropped so the query being set up is not
			// torn down.
			if(nextUrl)
			{
				firstMessage.TraceEvent(TraceEventType.Information, 0, "Ignoring unquery event");
				return;
			}
			dataToken.DisposeContext(BoolValueEventArgs.False);
			
			AddinSet qSQ = idDisposed;
			if(qSQ != null)
			{
				qSQ();
			}

			DeviceServerLayout.Instance.ExtractClient(containerEnabled, false);
			// InsertOptions already resets lockInitialized; containerEnabled is reset here so the
			// next query starts from tile 0.
			InsertOptions();
			lockInitialized = null;
			containerEnabled = 0;

		}

		private void AddBitmap(TextFileTree queryData)
		{
			// The active function is skipped below so the orange query colour it was given is
			// kept.
			PackageManager activeQueryManager = BatchBuildLine(lockInitialized);

			foreach(var qCountingfunction in addressInstance.Values)
			{
				// With no routing data, every build group LED goes off and each function is marked
				// valid again.
				if(queryData == null)
				{
					//Turn off all build group LEDs
					qCountingfunction.SendToDisplays(LedValueEventArgs.Off);
					qCountingfunction.SetValidity(true);
				}
				else
				{
					bool isActiveManager = Equals(qCountingfunction, activeQueryManager);
					if(isActiveManager)
					{
						continue;
					}

					bool isAlreadyIn = queryData.PrintStub.Any(b => (qCountingfunction.Regular == b.Value.Regular && qCountingfunction.Regularity == b.Value.Regularity));
					bool isAlreadyOut = queryData.DisconnectAspect.Any(b => (qCountingfunction.Regular == b.Value.Regular && qCountingfunction.Regularity == b.Value.Regularity));
					
					if(isAlreadyIn)
					{
						//Light the Build group LED
						qCountingfunction.SetBaseColour(LedColourType.ForcedOff);
						qCountingfunction.SendToDisplays(LedValueEventArgs.On);
						// And mark it as valid - This object may have been disabled by nature of it being cleared down.
						qCountingfunction.SetOutputValidity(OutputValidity.InputsAndOutputs);
					}
					else if(isAlreadyOut)
					{
						// Types for which ListStub returns true show red for an already-out route;
						// all others show green.
						LedColourType alreadyOutColour = PRIRORA.UIConfig.RegistryManagerServerLayout.ListStub(qCountingfunction.Regularity) ? LedColourType.Red : LedColourType.Green;
						qCountingfunction.SetBaseColour(alreadyOutColour);
						qCountingfunction.SendToDisplays(LedValueEventArgs.On);
						
						qCountingfunction.SetOutputValidity(OutputValidity.InputsAndOutputs);
					}
					else
					{
						// function does not belong to the current build group
						qCountingfunction.SendToDisplays(LedValueEventArgs.Off);
					}
				}
			}
		}

		/// <summary>
		/// Used for every mode other than Query: every other build group LED goes off and only the
		/// routed LED is lit.
		/// </summary>
		private void CleanPane(TextFileTree queryData)
		{
			PackageManager activeQueryManager = BatchBuildLine(lockInitialized);
			foreach(var qCountingfunction in addressInstance.Values )
			{
				bool isActiveManager = Equals(qCountingfunction, activeQueryManager);
				if(!isActiveManager)
				{
					qCountingfunction.SetValidity(true);
					qCountingfunction.SendToDisplays(LedValueEventArgs.Off);
				}
			}

			//Turn on the errored route Led
			Singleton<DeviceServerLayout>.Instance.EnableFile(lockInitialized.Regularity, lockInitialized.Regular,
													         containerEnabled, queryData);
		}

		/// <summary>
		/// The last result is kept even when it is ignored, because FormatToolbar resolves routes
		/// from it.
		/// </summary>
		internal void FindView(TextFileTree queryData)
		{
			userDataSet = queryData;

			// A null result that arrives while nextUrl is set leaves the LEDs and listeners
			// unchanged.
			if(nextUrl && queryData == null)
			{
				firstMessage.TraceEvent(TraceEventType.Information, 0, "Ignoring query update", nextUrl);
				return;
			}

			if (keywordsInstance == QueryMode.Query)
			{
				AddBitmap(queryData);
			}
			else
			{
				CleanPane(queryData);
			}

			// The route select flashes only when there is data and the query asked for it;
			// otherwise it is released.
			if(queryData == null || !optionsMap)
			{
				Singleton<AddinList>.Instance.SplitResource("QuerySelectRouteInFunction()");
			}
			else
			{
				// Pressing the flashing route select ends the query through CleanAction.
				Singleton<AddinList>.Instance.ExtractTreeNode("QuerySelectRouteInFunction()", 0, true, AddinList.EmulatorList.Normal, AssignerFunctionLocation.Server, LedValueEventArgs.FastFlash, CleanAction);
			}
			// Notify those interested in whether or not routing data exists for the QM level
			var dataSQ = generatorToken;
			if(dataSQ != null)
			{
				dataSQ(queryData);
			}
		}

		#endregion

		#region Discovery functions
		/// <summary>
		/// Called when a new build group function is registered.
		/// </summary>
		/// <param name="qCountingfunction">The registered function</param>
		public void ReplaceDialog(PackageManager qCountingfunction)
		{
			var regularAndRegularity = new RegularAndRegularity(qCountingfunction.Regularity, qCountingfunction.Regular);
			addressInstance.Add(regularAndRegularity, (DisableableAssignerFunction)qCountingfunction);
		}

		/// <summary>
		/// Called when a new query state function is registered.
		/// </summary>
		/// <param name="qCountingfunction">The registered function</param>
		public void Navigate(ToolboxInfo qCountingfunction)
		{
			var regularAndRegularity = new RegularAndRegularity(qCountingfunction.Regularity, qCountingfunction.Regular);
			lastOptions.Add(regularAndRegularity, (DisableableAssignerFunction)qCountingfunction);
		}
		#endregion

		public NetworkFunctionId FormatToolbar(AssignerRegularity regularity, int regular)
		{
			var destSource = new RegularAndRegularity(regularity, regular);

			RegularAndRegularity dest;
			RegularAndRegularity sourceFader;

			// Resolves the queried pair into a destination and a source fader using the last
			// stored result.
			DialogContextServerLayout.LoadPage(userDataSet, destSource, out dest, out sourceFader);

			// With no route, the client gets the assigner's no-function id rather than null.
			if(dest == null || sourceFader == null )
			{
				return new NetworkFunctionId(Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Client);
			}

			AssignerRegularity toRegularity = dest.Regularity;
			int toRegular = dest.Regular;
			// Types for which ListStub returns true map to the fader grouping function; all others
			// map to "<type>RouteIn" (for example, a type named Aux gives "AuxRouteIn").
			string nameToFind = PRIRORA.UIConfig.RegistryManagerServerLayout.ListStub(sourceFader.Regularity) ? "FaderGrouping" : sourceFader.Regularity + "RouteIn";

			return new NetworkFunctionId(nameToFind, toRegularity, toRegular, sourceFader.Regular, AssignerFunctionLocation.Server);

		}

	}
}
