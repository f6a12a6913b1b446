/*
 * Builds and holds the soft-key menu trees for a console front panel, and tells listeners when
 * those menus should be redrawn. The single instance creates one list object per menu area and
 * sets several of them up. It subscribes to changes in the cue list, event list, path-number map,
 * path labels and rehearse-mode names. Every one of those change paths ends in
 * PatchCabinetMenuListExtrasHandler, which raises SoftKeyFunctionDisplayListChanged only after
 * UpdateOnAssignerClientsConnected has been called. Cue and event names are kept in two
 * lock-guarded maps that ContextLabels merges into one snapshot, and the Assemble methods build
 * fresh node lists on request.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Routing;
using ViewModel;

using System.Diagnostics;
using System.Threading;

#endregion

namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The constructor runs the whole setup chain, so each instance registers its own assigner
    /// controls and event subscriptions.
    /// </summary>
    public class MenuListsManager : Singleton<MenuListsManager>
    {
        #region Enums

        /// <summary>
        /// Selects which menu AssembleEventSourceDestinationMenu builds; the value is passed on to
        /// each list object whose branch differs between Source and Destination.
        /// </summary>
        public enum EventMenuType
        {
            EventSource,
            EventDestination,
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Trace source shared by both batchers and both batch callbacks; it is static, so its name
        /// comes from the type rather than from an instance.
        /// </summary>
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource(typeof(MenuListsManager).Name);
        private readonly FrontPanelPaneMenuList m_FrontPanelPaneMenuList = new FrontPanelPaneMenuList();
        private readonly ComponentRoutingMenuList m_ComponentRoutingMenuList;
        private readonly FocusMenuList m_FocusMenuList = new FocusMenuList();
        private readonly GlobalControlMenuList m_GlobalControlMenuList = new GlobalControlMenuList();
        private readonly ResetComponentMenuList m_ResetComponentMenuList = new ResetComponentMenuList();
        private readonly CueRecallMenuList m_CueRecallMenuList = new CueRecallMenuList();
        private readonly PictureRecallMenuList m_PictureRecallMenuList = new PictureRecallMenuList();
        private readonly MidiAutomationRangeMenuList m_MidiAutomationRangeMenuList = new MidiAutomationRangeMenuList();
        private readonly PageConfigMenuList m_PageConfigMenuList = new PageConfigMenuList();
        private readonly PatchCabinetMenuList m_PatchCabinetMenuList;
        private readonly MidiAutomationControlMenuList m_MidiAutomationControlMenuList = new MidiAutomationControlMenuList();
        private readonly AddInMenuList m_AddInMenuList = new AddInMenuList();
        private readonly AutomationRangeMenuList m_AutomationRangeMenuList = new AutomationRangeMenuList();
        private readonly FunctionGeneratorMenuList m_FunctionGeneratorMenuList;
        private readonly PathFaderMenuList m_PathFaderMenuList;
        private readonly InputMenuList m_InputMenuList = new InputMenuList();
        private readonly OutputMenuList m_OutputMenuList = new OutputMenuList();
        private readonly MonitorMenuList m_MonitorMenuList = new MonitorMenuList();
        private readonly LayerMenuList m_LayerMenuList = new LayerMenuList();
        private readonly TalkbackMenuList m_TalkbackMenuList = new TalkbackMenuList();
        private readonly OscillatorMenuList m_OscillatorMenuList = new OscillatorMenuList();
        private readonly StageBoxMenuList m_StageBoxMenuList = new StageBoxMenuList();
        /// <summary>
        /// Maps (PerAutomationCue, routing id) to the cue's scene name; written by the cue-list
        /// handler and read by ContextLabels, each time under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, string> m_RoutingRegularityWithHourIdToContextName = new Dictionary<Tuple<AssignerRegularity, int>, string>();
        /// <summary>
        /// Scene names from the previous cue-list update, in list order; compared element by
        /// element with each new list to detect renames, under a lock on this list.
        /// </summary>
        private readonly List<string> m_CueNames = new List<string>();
        /// <summary>
        /// Maps (PerEvent, routing id) to the event name; written by the event-list handler and
        /// read by ContextLabels, each time under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, string> m_AutomationRegularityWithHourIdToContextName = new Dictionary<Tuple<AssignerRegularity, int>, string>();
        /// <summary>
        /// Current cue id from the previous cue-list update. It starts at 0, so the first update
        /// always rebuilds, and so does any update that follows one reporting cue id 0.
        /// </summary>
        private int m_CurrentCueId;
        /// <summary>
        /// Event names from the previous event-list update, in list order, locked on itself like
        /// the cue names.
        /// </summary>
        private readonly List<string> m_EventNames = new List<string>();
        /// <summary>
        /// Set by UpdateOnAssignerClientsConnected; while false, change notifications are dropped
        /// instead of raised.
        /// </summary>
        private bool m_AssignerClientConnected;
        /// <summary>
        /// Backing delegate for SoftKeyFunctionDisplayListChanged, replaced atomically by the
        /// custom add and remove accessors.
        /// </summary>
        private EventHandler m_SoftKeyFunctionDisplayListChanged;
        /// <summary>
        /// Interval in milliseconds passed to both Batcher instances created during setup.
        /// </summary>
        private const int BatchUpdatesMilliseconds = 500;

        #endregion

        #region Default Soft-Key Menu Items (with Legacy items)

        /// <summary>
        /// Contains SoftKeyMenuItems for non-default menu functions, such as items that have existed previously and been removed, or are not typically a visible part of the current UI Flow.
        /// </summary>
        private static readonly HashSet<SoftKeyFunctionMenuItem> obsoleteSoftKeyMenuItemsToBePreserved = new HashSet<SoftKeyFunctionMenuItem>();

        /// <summary>
        /// Returns the shared static set itself, not a copy, so items a caller adds are seen by
        /// every other reader.
        /// </summary>
        public static HashSet<SoftKeyFunctionMenuItem> ObsoleteSoftKeyMenuItemsToBePreserved
        {
            get { return obsoleteSoftKeyMenuItemsToBePreserved; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Runs once, before the type is first used, and fills the preserved set from the
        /// product-family options as they read at that moment.
        /// </summary>
        static MenuListsManager()
        {
            //Obsolete items, but preserve the assignments for no-docs users that are currently using them.
            if (Options.Options.IsLiveFamily)
            {
                // Each entry keeps an old function name assignable though no current menu offers
                // it; all use per-console regularity and zero indices, and only this rehearse-mode
                // entry targets the audio server rather than the front panel.
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Global", "GlobalRehearseModeSwitch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Global", "GlobalRehearseMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false));

                //Documents Mode Menu Items in Live
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Automation", "ScreenPageRootItem.Automation", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Overview", "ScreenPageRootItem.Overview", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Effects", "ScreenPageRootItem.Effects", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Screen Query", "ScreenPageRootItem.ScreenQuery", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "I/O", "ScreenPageSetupItem.IO", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "XY Routing", "ScreenPageSetupItem.MelleNor", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));

                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Network", "ScreenPageSetupOptionsItem.Network", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
                ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                    "Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false));
            }

            // Live and Broadcast families both get the signal-switcher entries; Live gets them in
            // addition to the entries above.
            if (Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily)
            {
                // One Input B entry per signal-switcher group, groups 1 to 4 inclusive, so four
                // entries are added.
                for (int group = 1; group <= 4; group++)
                {
                    ObsoleteSoftKeyMenuItemsToBePreserved.Add(new SoftKeyFunctionMenuItem(
                        "Input B", "SignalSwitcherInputB", AssignerRegularity.PerSignalSwitcher, group, 0, AssignerFunctionLocation.AudioServer, false));
                }
            }
        }

        /// <summary>
        /// Four lists are created here instead of in field initialisers; all of them exist before
        /// SetupMenuList calls SetupMenu on several of them.
        /// </summary>
        public MenuListsManager()
        {
            this.m_ComponentRoutingMenuList = new ComponentRoutingMenuList();
            this.m_FunctionGeneratorMenuList = new FunctionGeneratorMenuList();
            // Subscribed before SetupMenuList, so a MenuChanged raised while the cue recall list
            // is being set up still reaches the handler, which drops it until clients connect.
            this.m_CueRecallMenuList.MenuChanged += this.CueRecallMenuList_MenuChanged;
            this.m_PatchCabinetMenuList = new PatchCabinetMenuList();
            this.m_PathFaderMenuList = new PathFaderMenuList();
            this.SetupMenuList();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Fired when the context menu list has changed, or if new names are available for given context menu items.
        /// </summary>
        public event EventHandler SoftKeyFunctionDisplayListChanged
        {
            add
            {
                // Lock-free subscribe: combine the new handler with a snapshot and store it only
                // if the field still holds that snapshot. If another thread changed the field
                // meanwhile, CompareExchange returns the newer delegate and the loop retries with
                // it, so no concurrent add or remove is lost.
                EventHandler threadSafeHandler=this.m_SoftKeyFunctionDisplayListChanged;
                EventHandler origHandler;
                do
                {
                    origHandler=threadSafeHandler;
                    EventHandler newHandler=(EventHandler)Delegate.Combine(origHandler, value);
                    // Example: thread A reads H1 and builds H1+X; thread B stores H1+Y first; A's
                    // exchange finds H1+Y rather than H1, returns it, and A retries to store
                    // H1+Y+X.
                    threadSafeHandler=Interlocked.CompareExchange(ref this.m_SoftKeyFunctionDisplayListChanged, newHandler, origHandler);
                }while(threadSafeHandler!=origHandler);
            }
            remove
            {
                // Same retry loop as add; removing a handler that is not subscribed leaves the
                // delegate unchanged, and removing the last one stores null.
                EventHandler threadSafeHandler=this.m_SoftKeyFunctionDisplayListChanged;
                EventHandler origHandler;
                do
                {
                    origHandler=threadSafeHandler;
                    EventHandler newHandler=(EventHandler)Delegate.Remove(origHandler, value);
                    threadSafeHandler=Interlocked.CompareExchange(ref this.m_SoftKeyFunctionDisplayListChanged, newHandler, origHandler);
                }while(threadSafeHandler!=origHandler);
            }
        }
        private void SoftKeyFunctionDisplayListChangedHandler()
        {
            // Copied to a local so a concurrent removal that sets the field to null cannot fall
            // between the null check and the call.
            EventHandler handler= this.m_SoftKeyFunctionDisplayListChanged;
            if(handler!=null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The one gate through which every change path raises the redraw event; before client
        /// connection it does nothing, so early changes cause no notifications.
        /// </summary>
        private void PatchCabinetMenuListExtrasHandler()
        {
            if (m_AssignerClientConnected)
            {
                SoftKeyFunctionDisplayListChangedHandler();
            }
        }

        #endregion

        /// <summary>
        /// Called by Main when the assigner clients have connected
        /// so that we can start building the lists, as there is no
        /// advantage in doing it earlier if there not going to be used in the beginning
        /// </summary>
        public void UpdateOnAssignerClientsConnected()
        {
            // The flag is set before firing, so this call and every later change notification pass
            // the gate; listeners then rebuild once, picking up changes suppressed earlier.
            m_AssignerClientConnected = true;
            PatchCabinetMenuListExtrasHandler();
        }

        /// <summary>
        /// Snapshot of every known context name, cue and event together. Each map is copied under
        /// its own lock and merged outside both, so no lock is held during the merge and the caller
        /// gets a new dictionary it may change freely.
        /// </summary>
        public Dictionary<Tuple<AssignerRegularity, int>, string> ContextLabels
        {
            get
            {
                Dictionary<Tuple<AssignerRegularity, int>, string> cueNames;
                lock (this.m_RoutingRegularityWithHourIdToContextName)
                {
                    cueNames = new Dictionary<Tuple<AssignerRegularity, int>, string>(this.m_RoutingRegularityWithHourIdToContextName);
                }
                Dictionary<Tuple<AssignerRegularity, int>, string> eventNames;
                lock (this.m_AutomationRegularityWithHourIdToContextName)
                {
                    eventNames = new Dictionary<Tuple<AssignerRegularity, int>, string>(this.m_AutomationRegularityWithHourIdToContextName);
                }
                
                 // ToDictionary throws on a repeated key; the cue map is only written with
                 // PerAutomationCue keys and the event map with PerEvent keys, so the two sources
                 // cannot collide.
                 return cueNames
                    .Concat(eventNames)
                    .ToDictionary(p => p.Key, p => p.Value);
            }
        }

        #region Receivers

        /// <summary>
        /// Receives cue navigator display updates from the control registered in
        /// RegisterCueNavigatorControl; arguments of any other type are ignored.
        /// </summary>
        private void CueNavigatorManager_CueNavigatorChanged(object sender, ValueEventArgs args)
        {
            var cueNavigatorList = args as CueNavigatorValueEventArgs;
            if (cueNavigatorList == null)
            {
                return;
            }
            bool countChanged;
            var namesChanged = false;
            int currentCueId;
            // Only the comparison runs under the lock; the rebuild below runs without it, and the
            // cached names are replaced afterwards under a second lock.
            lock (this.m_CueNames)
            {
                currentCueId = this.m_CurrentCueId;
                countChanged = this.m_CueNames.Count != cueNavigatorList.CueList.Count;
                if (!countChanged)
                {
                    // Example: cached A,B and incoming A,C have the same count; the loop stops at
                    // index 1 and namesChanged becomes true.
                    for (int i = 0; i < cueNavigatorList.CueList.Count; i++)
                    {
                        if (this.m_CueNames[i] != cueNavigatorList.CueList[i].SceneName)
                        {
                            namesChanged = true;
                            break;
                        }
                    }
                }
            }

            // A change of current cue alone triggers no rebuild unless the previous current id was
            // 0.
            if (currentCueId == 0 || countChanged || namesChanged)
            {
                // The cue list has changed, so let's send an updated list
                this.m_FrontPanelPaneMenuList.RegisterCueList(cueNavigatorList);
                
                // Existing keys are overwritten with the new scene name and none are removed here,
                // so ids missing from the new list keep their last name.
                lock (this.m_RoutingRegularityWithHourIdToContextName)
                {
                    for (int i = 0; i < cueNavigatorList.CueList.Count; i++)
                    {
                        var key = Tuple.Create(AssignerRegularity.PerAutomationCue, cueNavigatorList.CueList[i].RoutingId);
                        this.m_RoutingRegularityWithHourIdToContextName[key] = cueNavigatorList.CueList[i].SceneName;
                    }
                }
                
                PatchCabinetMenuListExtrasHandler();
            }

            // The cache is replaced on every call, changed or not, so the next comparison is
            // against this list.
            lock (this.m_CueNames)
            {
                this.m_CurrentCueId = cueNavigatorList.CurrentCueId;
                this.m_CueNames.Clear();
               
                this.m_CueNames.AddRange(cueNavigatorList.CueList.Select(c => c.SceneName));
            }
        }

        /// <summary>
        /// Same compare-then-refresh pattern as the cue handler, applied to event names, but with
        /// no current-id check: a first update holding zero events matches the empty cache and
        /// raises nothing.
        /// </summary>
        private void EventListManager_EventListChanged(object sender, ValueEventArgs args)
        {
            var cueNavigatorList = args as EventListValueEventArgs;
            if (cueNavigatorList == null)
            {
                return;
            }
            bool countChanged;
            var namesChanged = false;
            lock (this.m_EventNames)
            {
                countChanged = this.m_EventNames.Count != cueNavigatorList.EventList.Count;
                if (!countChanged)
                {
                    for (int i = 0; i < cueNavigatorList.EventList.Count; i++)
                    {
                        if (this.m_EventNames[i] != cueNavigatorList.EventList[i].Name)
                        {
                            namesChanged = true;
                            break;
                        }
                    }
                }
            }

            if (countChanged || namesChanged)
            {
                // The event list has changed, so let's send an updated list
                this.m_CueRecallMenuList.CloseMenu();
                lock (this.m_AutomationRegularityWithHourIdToContextName)
                {
                    for (int i = 0; i < cueNavigatorList.EventList.Count; i++)
                    {
                        var key = Tuple.Create(AssignerRegularity.PerEvent, cueNavigatorList.EventList[i].RoutingId);
                        this.m_AutomationRegularityWithHourIdToContextName[key] = cueNavigatorList.EventList[i].Name;
                    }
                }
                
                PatchCabinetMenuListExtrasHandler();
            }

            lock (this.m_EventNames)
            {
                this.m_EventNames.Clear();
               
                this.m_EventNames.AddRange(cueNavigatorList.EventList.Select(c => c.Name));
            }
        }

        /// <summary>
        /// DisplayChanged is hooked before AssignByName, so an update raised as soon as the control
        /// is assigned is not missed.
        /// </summary>
        private void RegisterCueNavigatorControl()
        {
            var e = new EventAssignerControl("AutomationControl", AssignerRegularity.PerConsole, 0, 0);
            e.DisplayChanged += CueNavigatorManager_CueNavigatorChanged;
            Assigner.TheAssigner.AssignByName(e, "Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        private void RegisterEventListControl()
        {
            // Same order as the cue navigator control: handler attached first, then the control is
            // assigned.
            var e = new EventAssignerControl("EventManagerControl", AssignerRegularity.PerConsole, 0, 0);
            e.DisplayChanged += EventListManager_EventListChanged;

            Assigner.TheAssigner.AssignByName(e, "EventManagerList", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        #endregion



        #region SoftKeyFunctionMenuList Methods

        /// <summary>
        /// Builds a new top-level list on each call: seven fixed nodes in this order, then the DAW
        /// and dynamic-automation branches when those options are on, and the cue recall branch
        /// last, only when EventSelectBranch is not null.
        /// </summary>
        public List<MenuListNode> AssembleSoftKeyMenu()
        {
            // Create the menu for the bank soft-keys
            var softKeyMenu=new List<MenuListNode>
                {
                    PathSettingsDatabaseEditor.nextContainer,
                    m_FocusMenuList.MenuSelectBranch,
                    m_FrontPanelPaneMenuList.GetFrontPanelBranch(),
                    m_ComponentRoutingMenuList.GetFrontPanelSoftKeyBranch(),
                    m_FunctionGeneratorMenuList.GetFunctionGeneratorBranch(),
                    m_AutomationRangeMenuList.GetAutomationRangeBranch(),
                    m_GlobalControlMenuList.GetFrontPanelBranch()
                };
            if (Options.Options.HasDawControl)
            {
                softKeyMenu.Add(m_ResetComponentMenuList.DawControlBranch);
            }
            if (Options.Options.SupportsDynamicAutomation)
            {
                softKeyMenu.Add(m_MidiAutomationRangeMenuList.GetMidiAutomationRangeBranch());
            }

            var cueRecallNode = m_CueRecallMenuList.EventSelectBranch;
            if (cueRecallNode != null)
            {
                softKeyMenu.Add(cueRecallNode);
            }

            return softKeyMenu;
        }

        private List<MenuListNode> AssembleEventSourceDestinationMenu(EventMenuType eventMenuType)
        {
            // Filter words are set first, before PatchPlacementMenu is asked below for its branch
            // with the same menu type.
            m_PatchCabinetMenuList.SetFilterWords(eventMenuType);

            // Create the menu for the Source/Destination soft-keys
            var sourceDestinationMenu=new List<MenuListNode>
                {
                    PathSettingsDatabaseEditor.nextContainer,
                    m_PictureRecallMenuList.RecallMenu(eventMenuType),
                    m_PatchCabinetMenuList.PatchPlacementMenu(eventMenuType),
                };

            if (Options.Options.HasDawControl)
            {
                sourceDestinationMenu.Add(m_PageConfigMenuList.PageEventActionMenuBranch(eventMenuType));
            }

            if (Options.Options.SupportsDynamicAutomation)
            {
                sourceDestinationMenu.Add(
                    m_MidiAutomationControlMenuList.AutomationControlMenuBranch(eventMenuType));
            }

            // The add-in status branch appears only in the Source menu, and always as its last
            // node.
            if (eventMenuType == EventMenuType.EventSource)
            {
                //Only display on the Event Source button
                sourceDestinationMenu.Add(m_AddInMenuList.StatusFunctionsBranch);
            }

            return sourceDestinationMenu;
        }

        public List<MenuListNode> AssembleEventSourceMenu()
        {
            return AssembleEventSourceDestinationMenu(EventMenuType.EventSource);
        }

        public List<MenuListNode> AssembleEventDestinationMenu()
        {
            return AssembleEventSourceDestinationMenu(EventMenuType.EventDestination);
        }

        public List<MenuListNode> AssemblePathFaderMenu()
        {
            // SetupSoftKeyMenu runs before every fetch, so each call returns a menu built from the
            // path fader list's state at that moment.
            this.m_PathFaderMenuList.SetupSoftKeyMenu();
            return this.m_PathFaderMenuList.FrontPanelSoftKeyMenu();
        }
        #endregion

        #region Initialisation

        /// <summary>
        /// The menu lists are set up before the assigner controls are registered, so a cue update
        /// arriving once those controls are live finds the front-panel pane list ready for
        /// RegisterCueList; event subscriptions come last.
        /// </summary>
        private void SetupMenuList()
        {
            // Create all of the possible menu items
            this.m_ComponentRoutingMenuList.SetupMenu();
            this.m_FrontPanelPaneMenuList.SetupMenu();
            this.m_CueRecallMenuList.SetupMenu();
            this.m_PatchCabinetMenuList.SetupMenu();
            this.m_PathFaderMenuList.SetupMenu();

            this.RegisterCueNavigatorControl();
            this.RegisterEventListControl();

            this.RegisterPathLabelChanges();

            this.CreateManagers();

            // and go ahead with registering for the events themselves
            this.RegisterEvents();
        }

        /// <summary>
        /// Path number map changes are queued by regularity; NotifyListChanged receives them as an
        /// array that may repeat a regularity and removes repeats itself, only for tracing.
        /// </summary>
        private void CreateManagers()
        {
            // Register with the path number map view-model to receive updates when path numbers are changed.
            var batcher=new Batcher<AssignerRegularity>(
                GetType().Name + ".PathNumberMapChange",
                managerList,
                this.NotifyListChanged,
                BatchUpdatesMilliseconds);
            // The batcher exists only in this closure; the subscription is what holds it.
            PathNumMapViewModel.Instance.MapChanged+=(sender, args) => batcher.Add(args.Regularity);
        }

        /// <summary>
        /// Path label changes are queued as event arguments and delivered to RefreshEmulatorList as
        /// an array.
        /// </summary>
        private void RegisterPathLabelChanges()
        {
            // Register for path-label changes, to refresh the emulator
            // soft-key menu lists when path labels of visible paths are altered.
            var batcher=new Batcher<DisplayUtils.PathSpecifierEventArgs>(
                GetType().Name + ".PathLabelChange",
                managerList,
                this.RefreshEmulatorList,
                BatchUpdatesMilliseconds);
            PathLabelsMonitor.PathLabelChanged+=(sender, args) =>
            {
                // Only labels on paths currently visible for that regularity are queued; changes
                // to other paths are dropped here and never reach RefreshEmulatorList.
                if (PathNumMapViewModel.Instance.GetVisibleDisplayNumbers(args.Regularity).Contains(args.Regular))
                {
                    batcher.Add(args);
                }
            };
        }

        private void RegisterEvents()
        {
            // The rehearse-mode name handler only forwards to the shared gate.
            RehearseModeGroupNamesMonitor.RehearseModeGroupNameChanged+=this.RehearseModeGroupNameChanged;
        }

        private void RehearseModeGroupNameChanged(object sender, EventArgs args)
        {
            PatchCabinetMenuListExtrasHandler();
        }

        /// <summary>
        /// Example: a batch of PerConsole, PerConsole and one other regularity traces as 3 changes
        /// across 2 distinct regularities.
        /// </summary>
        private void NotifyListChanged(AssignerRegularity[] updatedRegularities)
        {
            // The distinct list is computed only when Information tracing is enabled, so a
            // disabled trace level skips that work.
            if (managerList.Switch.ShouldTrace(TraceEventType.Information))
            {
                AssignerRegularity[] distinctUpdatedRegularities = updatedRegularities.Distinct().ToArray();
                managerList.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    updatedRegularities.Length,
                    distinctUpdatedRegularities.AsString(false, true, " ", null, null));
            }
            // Fire the menu updated event once the assigner clients are connected.
            PatchCabinetMenuListExtrasHandler();
        }

        /// <summary>
        /// Traces without a level check, unlike NotifyListChanged, then goes through the same gate.
        /// </summary>
        private void RefreshEmulatorList(DisplayUtils.PathSpecifierEventArgs[] pathArgs)
        {
            managerList.TraceEvent(
                TraceEventType.Information,
                0,
                "Handling {0} batched path label changes.",
                pathArgs.Length);
            PatchCabinetMenuListExtrasHandler();
        }

        /// <summary>
        /// Forwards cue recall menu changes to the shared gate, so they too are dropped until
        /// clients connect.
        /// </summary>
        private void CueRecallMenuList_MenuChanged(object sender, EventArgs args)
        {
            PatchCabinetMenuListExtrasHandler();
        }

        #endregion
    }
}
