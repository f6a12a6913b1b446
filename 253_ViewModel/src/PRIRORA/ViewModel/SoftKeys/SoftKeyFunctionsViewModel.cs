#region using

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using ViewModel;

#endregion

namespace PRIRORA.ViewModel.SoftKeys
{
    public class SoftKeyFunctionsViewModel : ContainerViewModel
    {
        #region Members

        /// <summary>
        /// One monitor instance is handed to both the file loader and the event destination
        /// layouts, and its labels are also merged into ContextLabels.
        /// </summary>
        private readonly PathLabelsMonitor pathLabelsMonitor = new PathLabelsMonitor();
        private readonly EditorSiteServerLayout functionSelectLayout = new EditorSiteServerLayout();
        private readonly BookmarkConverterServerLayout menuSelectLayout = new BookmarkConverterServerLayout();
        private readonly SymbolResolverServerLayout eventListLayout = new SymbolResolverServerLayout();
        private readonly FileQueueServerLayout fileQueueLayout = new FileQueueServerLayout();
        private readonly DeploymentServiceServerLayout deploymentServiceLayout = new DeploymentServiceServerLayout();
        private readonly FunctionTableServerLayout functionTableLayout = new FunctionTableServerLayout();
        private readonly DockingPaneLoaderServerLayout dockingPaneLayout = new DockingPaneLoaderServerLayout();
        private readonly XmlFileQueueServerLayout consoleFunctionsLayout = new XmlFileQueueServerLayout();
        private readonly FileLoaderServerLayout fileLoaderLayout;
		private readonly ActionStreamServerLayout eventDestinationLayout;
        /// <summary>
        /// Keys pair a regularity with a routing id. Cue entries use CueNavigatorItem and event
        /// entries use EventListNameValue, so the two dictionaries never share a key with each
        /// other.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, string> cueLabels = new Dictionary<Tuple<AssignerRegularity, int>, string>();
        /// <summary>
        /// Scene names from the last cue list received, in list order. They are compared index by
        /// index against the next list to detect renames.
        /// </summary>
        private readonly List<string> cueNames = new List<string>();
        private readonly Dictionary<Tuple<AssignerRegularity, int>, string> eventLabels = new Dictionary<Tuple<AssignerRegularity, int>, string>();
        private readonly List<string> eventNames = new List<string>();
        /// <summary>
        /// Zero until a cue list has been received. While it is zero, every cue list forces a
        /// rebuild, even one whose count and names match.
        /// </summary>
        private int currentCueId;
        private int cueCount;
        private int eventCount;

        #endregion Members

        #region Lifecycle

        /// <summary>
        /// Constructs and initializes the Soft Key Functions portion of the GUI
        /// </summary>
        public SoftKeyFunctionsViewModel()
        {
            // This must run before UpdateDisplayList, because BuildSoftKeyFunctionMenu calls
            // fileLoaderLayout.FreeNode() and ExitComponent(). Calling the build first would
            // dereference a null field.
            fileLoaderLayout = new FileLoaderServerLayout(pathLabelsMonitor);
            UpdateDisplayList();
            // Subscribing after the first build means the initial UpdateDisplayList does not race
            // a menu-change callback on a list that is still null.
            fileLoaderLayout.firstName += OnFunctionMenuChanged;
            eventListLayout.firstName += OnEventListMenuChanged;

			// This must be assigned before UpdateEventDestinationDisplayList, which calls
			// eventDestinationLayout.NavigateStream().
			eventDestinationLayout = new ActionStreamServerLayout(pathLabelsMonitor);
       
            UpdateEventDestinationDisplayList();

            eventDestinationLayout.firstName += OnEventDestinationMenuChanged;
        }

        #endregion Lifecycle

        #region Properties

        /// <summary>
        /// Get a copy of the current labels.  The Assigner functions require a dictionary of labels to
        /// to convert from assigner function controls to labels for buttons.  So this needs to provide
        /// the Assigner functions with the correct labels to be able to make the conversion.  In order to
        /// update the labels, the new version of the dictionary needs to be provided to the Assigner functions again 
        /// after the caller has made the labels available.
        /// </summary>
        /// <value>The labels.</value>
        public Dictionary<Tuple<AssignerRegularity, int>, string> ContextLabels
        {
            // Each call builds a new dictionary, so callers must fetch this again after labels
            // change to see the new names.
            get
            {
                Dictionary<Tuple<AssignerRegularity, int>, string> cueLabelsCopy;
                // Each source dictionary is copied under its own lock, so the merge below works on
                // snapshots rather than on the live dictionaries.
                lock (cueLabels)
                {
                    cueLabelsCopy = new Dictionary<Tuple<AssignerRegularity, int>, string>(cueLabels);
                }
                Dictionary<Tuple<AssignerRegularity, int>, string> eventLabelsCopy;
                lock (eventLabels)
                {
                    eventLabelsCopy = new Dictionary<Tuple<AssignerRegularity, int>, string>(eventLabels);
                }
                // Merge order is cue labels, then path labels, then event labels.
                IEnumerable<KeyValuePair<Tuple<AssignerRegularity, int>, string>> allLabels = cueLabelsCopy
                    .Concat(pathLabelsMonitor.AllLabels).Concat(eventLabelsCopy);

                // ToDictionary throws ArgumentException if the same key appears in more than one
                // source. A path label key that matches a cue or event key would make this getter
                // fail.
                return allLabels.ToDictionary(GetKey, GetValue);
            }
        }

        /// <summary>
        /// The List of function menu items, atop of which the Soft Keys View will be layered.
        /// </summary>
        public static List<SoftKeyFunctionMenuNode> SoftKeyFunctionDisplayList
        {
            get { return softKeyFunctionDisplayList; }
            private set { softKeyFunctionDisplayList = value; }
        }
        /// <summary>
        /// This is static, so every instance writes to the same list and the most recent build from
        /// any instance is the one returned.
        /// </summary>
        private static List<SoftKeyFunctionMenuNode> softKeyFunctionDisplayList;

        /// <summary>
        /// The List of function menu items, atop of which the Soft Keys View will be layered, for configuring the 
        /// Event Destination functions.
        /// </summary>
        public static List<SoftKeyFunctionMenuNode> EventDestinationFunctionDisplayList
        {
            get { return eventDestinationFunctionDisplayList; }
            private set { eventDestinationFunctionDisplayList = value; }
        }
        /// <summary>
        /// This is static like the main list and is shared by all instances.
        /// </summary>
        private static List<SoftKeyFunctionMenuNode> eventDestinationFunctionDisplayList;

        #endregion Properties

        #region Events

        /// <summary>
        /// Handler for when the SoftKeyFunctionDisplayList is changed.  The Soft Keys View needs to re-render itself 
        /// to get the latest contents of the SoftKeyFunctionDisplayList.
        /// </summary>
        public event EventHandler SoftKeyFunctionDisplayListChanged;

        private void OnSoftKeyFunctionDisplayListChanged()
        {
            // The delegate is copied to a local first so a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler handler = SoftKeyFunctionDisplayListChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// This function gets and subscribes to the Cue Navigator 
        /// options which for the Navigator Display in the Automation Screen
        /// </summary>
        private void SubscribeToCueNavigator()
        {
            // Get and subscribe to the Cue Navigator.  The value of the Cue Navigator dynamically loads the
            // the navigator list with the button labels.
            EventAssignerControl cueNavigatorControl = new EventAssignerControl("AutomationControl", AssignerRegularity.Global, 0, 0);
            // The handler is attached before AssignByName so any value the assignment delivers
            // straight away is not missed.
            cueNavigatorControl.DisplayChanged += OnCueNavigatorChanged;

			Assigner.TheAssigner.AssignByName(cueNavigatorControl, "Cue Navigator Display", AssignerRegularity.Global, 0, 
                0, AssignerFunctionLocation.AutomationCue);
        }

        /// <summary>
        /// This function gets and subscribes to the Event List 
        /// which is used for the Event Manager Buttons on the Navigator Pages
        /// </summary>
        private void SubscribeToEventList()
        {
            // Get and subscribe to the Event Manager Data.  The value of the EventManager dynamically loads the
            // the Event Manager List with the button labels.
            EventAssignerControl eventListControl = new EventAssignerControl("EventManagerControl", AssignerRegularity.Global, 0, 0);
            eventListControl.DisplayChanged += OnEventListChanged;

			Assigner.TheAssigner.AssignByName(eventListControl, "EventManagerList", AssignerRegularity.Global, 0, 0, 
                AssignerFunctionLocation.AutomationCue);
        }

		/// <summary>
		/// This handler is called when the value event of the Assigner value
		/// control fires, indicating that the Cue Navigator has changed.
		/// It converts the Cue Navigator to menu items within the Soft Key Function menu.
		/// </summary>
		/// <param name="sender">This is the sender for the callback</param>
		/// <param name="e">The value event args.  This will contain the current value of Cue Navigator.</param>
        private void OnCueNavigatorChanged(object sender, ValueEventArgs e)
        {
            CueNavigatorValueEventArgs args = e as CueNavigatorValueEventArgs;
            if (args == null)
            {
                return;
            }
            // All state changes run inside UpdateUI, so cueCount, cueNames and the display list
            // are only touched there.
            UIFramework.ViewModel.UpdateUI(() =>
            {
                // Update the labels dictionary
                bool labelsChanged = false;
                // Names are compared only when the counts match. That guarantees cueNames[i] is in
                // range for every i below the count.
                if (cueCount == args.CueList.Count)
                {
                    // Only need to update the labels if the cue name changed
                    for (int i = 0; i < args.CueList.Count; i++)
                    {
                        if (cueNames[i] != args.CueList[i].SceneName)
                        {
                            labelsChanged = true;
                            break;
                        }
                    }
                }

                // A change in count rebuilds even when the first names match. For example, going
                // from 5 to 6 cues always rebuilds.
                if (currentCueId == 0 || cueCount != args.CueList.Count || labelsChanged)
                {
                    // Create the nav page soft keys if needed
                    functionSelectLayout.DisableActivator(args);

                    for (int i = 0; i < args.CueList.Count; i++)
                    {
                        Tuple<AssignerRegularity, int> key = Tuple.Create(AssignerRegularity.CueNavigatorItem, args.CueList[i].RoutingId);
                        // Existing keys are overwritten and new ones added. Keys for cues no
                        // longer in the list are not removed here.
                        cueLabels[key] = args.CueList[i].SceneName;
                    }

                    // Rebuild the Function Display List (this needs to happen anytime the number of cues or cue names change)
                    UpdateDisplayList();
                }

                // Make sure that the current cue id and the number of cues are up-to-date
                currentCueId = args.CurrentCueId;
                // These are updated on every call, including calls that skipped the rebuild, so
                // the next comparison is made against this list.
                cueCount = args.CueList.Count;

                // Store off the cue names used to generate the labels
                cueNames.Clear();
                for (int j = 0; j < args.CueList.Count; j++)
                {
                    cueNames.Add(args.CueList[j].SceneName);
                }
            });
        }

        /// <summary>
        /// This handler is called when the value event of the Event Manager value
        /// control fires, indicating that the Event List has changed.
        /// It converts the EventList to menu items within the Soft Key Function menu.
        /// </summary>
        /// <param name="sender">This is the sender for the callback</param>
        /// <param name="e">The value event args.  This will contain the current value of EventList.</param>
        private void OnEventListChanged(object sender, ValueEventArgs e)
        {
            EventListValueEventArgs args = e as EventListValueEventArgs;
            if (args == null)
            {
                return;
            }
            // This follows the same pattern as the cue handler, but there is no equivalent of
            // currentCueId. A first list with zero events therefore matches the initial eventCount
            // of 0 and triggers no rebuild.
            UIFramework.ViewModel.UpdateUI(() =>
            {
                // Update the labels dictionary
                bool labelsChanged = false;
                if (eventCount == args.EventList.Count)
                {
                    // Only need to update the labels if the event name changed
                    for (int i = 0; i < args.EventList.Count; i++)
                    {
                        // This is safe to index because the counts were checked as equal just
                        // above.
                        if (eventNames[i] != args.EventList[i].Name)
                        {
                            labelsChanged = true;
                            break;
                        }
                    }
                }

                // Any change in count, or any renamed event at the same position, triggers a
                // rebuild.
                if (eventCount != args.EventList.Count || labelsChanged)
                {
                    // Create the nav page soft keys if needed
                    eventListLayout.SaveMenu();

                    for (int i = 0; i < args.EventList.Count; i++)
                    {
                        Tuple<AssignerRegularity, int> key = Tuple.Create(AssignerRegularity.EventListNameValue, args.EventList[i].RoutingId);
                        // This writes under the (EventListNameValue, RoutingId) key. Stale keys
                        // from removed events remain in the dictionary.
                        eventLabels[key] = args.EventList[i].Name;
                    }

                    // Rebuild the Function Display List (this needs to happen anytime the number of events or event names change)
                    UpdateDisplayList();
                }

                // Store off the event names used to generate the labels
                eventCount = args.EventList.Count;
                eventNames.Clear();
                for (int j = 0; j < args.EventList.Count; j++)
                {
                    eventNames.Add(args.EventList[j].Name);
                }
            });
        }

        /// <summary>
        /// Updates the display list.  This needs to happen anytime
        /// the Cue and/or Event List names/count is changed.
        /// </summary>
        private void UpdateDisplayList()
        {
            // The whole list is replaced rather than changed in place, so a reader holding the old
            // list keeps a consistent snapshot.
            SoftKeyFunctionDisplayList = BuildSoftKeyFunctionMenu();
            OnSoftKeyFunctionDisplayListChanged();
        }

        /// <summary>
        /// Updates the functions and labels associated with the Event Destination functions
        /// </summary>
        private void UpdateEventDestinationDisplayList()
        {
            // Unlike UpdateDisplayList, this raises no change event.
            EventDestinationFunctionDisplayList = BuildEventDestinationMenu();
        }

        /// <summary>
        /// This method builds the top-level menu of Soft Key Functions
        /// </summary>
        /// <returns>The menu list</returns>
        private List<SoftKeyFunctionMenuNode> BuildSoftKeyFunctionMenu()
        {
            // Items appear in this order on the top-level soft keys. FunctionSelectBranch is built
            // lazily, so after DisableActivator it is rebuilt here with the current Fire Scene
            // pages.
            List<SoftKeyFunctionMenuNode> menu = new List<SoftKeyFunctionMenuNode>
            {
                TeltanexSerializerServerLayout.nextPropStore,
                menuSelectLayout.MenuSelectBranch,
                functionSelectLayout.FunctionSelectBranch,
                fileLoaderLayout.FreeNode(),
                fileLoaderLayout.ExitComponent(),
                deploymentServiceLayout.RebuildNetwork(),
                functionTableLayout.UnregisterTextFile()
            };
            return menu;
        }

        /// <summary>
        /// This method builds the top-level menu of Soft Key Functions 
        /// for configuring the Event Destination functions.
        /// </summary>
        /// <returns>The menu list</returns>
        private List<SoftKeyFunctionMenuNode> BuildEventDestinationMenu()
        {
            List<SoftKeyFunctionMenuNode> menu = new List<SoftKeyFunctionMenuNode>
            {
                TeltanexSerializerServerLayout.nextPropStore,
                consoleFunctionsLayout.ConsoleFunctionsBranch,
                eventDestinationLayout.NavigateStream()
            };
            return menu;
        }

        /// <summary>
        /// This function loads the data for this ViewModel
        /// </summary>
        public override void Load()
        {
            base.Load();
            // Both menus are cleared before the Cue Navigator subscription, so cue values arriving
            // afterwards do not build on stale menu contents.
            fileLoaderLayout.ClearMenu();
            eventDestinationLayout.ClearMenu();
            // This function gets and subscribes to the Cue Navigator 
            SubscribeToCueNavigator();
            // This function gets and subscribes to the Event List
            SubscribeToEventList();
        }

        /// <summary>
        /// Sadly have to do the entire update callback
        /// directly as the latest Managed Object does not trigger
        /// the show event on the updated Options object.  
        /// Since the Options object management is shared across all
        /// MoridanVMs must find another more specialized way
        /// of displaying the correct Option state.
        /// </summary>
        /// <param name="sender">the object requesting the refresh</param>
        /// <param name="e">Event arguments</param>
        private void OnFunctionMenuChanged(object sender, EventArgs e)
        {
            // Menu-change callbacks are marshalled through UpdateUI, the same path the cue and
            // event handlers use to rebuild.
            UIFramework.ViewModel.UpdateUI(UpdateDisplayList);
        }

        /// <summary>
        /// Sadly have to do the entire update callback
        /// directly as the latest Managed Object does not trigger
        /// the show event on the updated Options object.  
        /// </summary>
        /// <param name="sender">the object requesting the refresh</param>
        /// <param name="e">Event arguments</param>
        private void OnEventListMenuChanged(object sender, EventArgs e)
        {
            UIFramework.ViewModel.UpdateUI(UpdateDisplayList);
        }

        /// <summary>
        /// Sadly have to do the entire update callback
        /// directly as the latest Managed Object does not trigger
        /// the show event on the updated Options object.  
        /// </summary>
        /// <param name="sender">the object requesting the refresh</param>
        /// <param name="e">Event arguments</param>
        private void OnEventDestinationMenuChanged(object sender, EventArgs e)
        {
            // Only the event destination list is rebuilt here, and no change event is raised for
            // it.
            UIFramework.ViewModel.UpdateUI(UpdateEventDestinationDisplayList);
        }

        /// <summary>
        /// Returns the Key from the specified pair
        /// </summary>
        private static Tuple<AssignerRegularity, int> GetKey(KeyValuePair<Tuple<AssignerRegularity, int>, string> pair)
        {
            return pair.Key;
        }

        /// <summary>
        /// Returns the Value from the specified pair
        /// </summary>
        private static string GetValue(KeyValuePair<Tuple<AssignerRegularity, int>, string> pair)
        {
            return pair.Value;
        }

        #endregion Methods
    }
}
