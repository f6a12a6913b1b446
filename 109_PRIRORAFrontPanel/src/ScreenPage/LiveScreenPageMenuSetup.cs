/*
 * Builds the live front panel's screen-page menu model. It has five stored enum menu functions
 * (root, setup, setup options, file manager and tools), one system/power enum function, and the
 * softkey toggles behind each menu item. Each stored enum function reports changes to its allowed
 * set through AllowedChangedEvent. The handlers here pass those changes along the menu tree: an
 * emptied submenu drops its parent entry, and a parent that loses Setup disables its children.
 * Connectivity events set two pieces of shared state, the active flag and the current mode, and
 * these decide which items are taken out of the allowed sets. CreateSoftKeyFunctions is separate
 * from the constructor and has to be called to build the toggles.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.FrontPanel.AssignerFunctions.ScreenPageMenu;
using PRIRORA.FrontPanel.Shared.ScreenPageMenu;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

using ConnectivityMode = PRIRORA.NetworkTypes.ConnectivityMode;

namespace PRIRORA.FrontPanel.ScreenPage
{
    /// <summary>
    /// Overrides only UserInput from ScreenPageMenuSetup. All other behaviour is wired up in the
    /// constructor through event subscriptions on the menu functions, on Connectivity and on the
    /// physical model setting.
    /// </summary>
    public class LiveScreenPageMenuSetup : ScreenPageMenuSetup
    {
        #region private fields

        /// <summary>
        /// Setup items withdrawn while connected in RemoteSurface mode. Both are also in
        /// m_setupMenuDisallowedNoConnection, so they are already removed whenever no connection is
        /// active.
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> m_setupMenuDisallowedRemoteMode = new List<ScreenPageMenuSetupItem>
        {
            ScreenPageMenuSetupItem.LayerManager,
            ScreenPageMenuSetupItem.FileManager
        };
        /// <summary>
        /// Options items withdrawn while connected in RemoteSurface mode. System, Network and Daw
        /// also appear in m_optionsMenuDisallowedNoConnection, which is why ConnectionModeUpdate
        /// can skip the inactive case without leaving them allowed. Remote is in none of this
        /// class's lists, so this class never removes it.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> m_optionsMenuDisallowedRemoteMode = new List<ScreenPageMenuSetupOptionsItem>
        {
            ScreenPageMenuSetupOptionsItem.System,
            ScreenPageMenuSetupOptionsItem.Network,
            ScreenPageMenuSetupOptionsItem.Daw
        };

        /// <summary>
        /// Root entries removed while no connection is active. Setup is not in this list, so the
        /// root keeps Setup when the connection drops, and ConnectionActiveChangedHandler depends
        /// on that when it selects Setup.
        /// </summary>
        private readonly List<ScreenPageMenuRootItem> m_rootMenuDisallowedNoConnection = new List<ScreenPageMenuRootItem>
        {
            ScreenPageMenuRootItem.ChannelView,
            ScreenPageMenuRootItem.Automation,
            ScreenPageMenuRootItem.Overview,
            ScreenPageMenuRootItem.Effects,
            ScreenPageMenuRootItem.Matrix,
            ScreenPageMenuRootItem.ScreenQuery,
            ScreenPageMenuRootItem.Tools
        };
        /// <summary>
        /// Setup items removed while no connection is active. Options is not listed, so the Setup
        /// &gt; Options path stays open for the forced selection after a disconnect.
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> m_setupMenuDisallowedNoConnection = new List<ScreenPageMenuSetupItem>
        {
            ScreenPageMenuSetupItem.LayerManager,
            ScreenPageMenuSetupItem.IO,
            ScreenPageMenuSetupItem.FileManager,
            ScreenPageMenuSetupItem.ConsoleConfiguration
        };
        /// <summary>
        /// Options items removed while no connection is active. Remote and ExternalControl are the
        /// options toggles created below that are not in this list.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> m_optionsMenuDisallowedNoConnection = new List<ScreenPageMenuSetupOptionsItem>
        {
            ScreenPageMenuSetupOptionsItem.Console,
            ScreenPageMenuSetupOptionsItem.System,
            ScreenPageMenuSetupOptionsItem.Surface,
            ScreenPageMenuSetupOptionsItem.User,
            ScreenPageMenuSetupOptionsItem.UserKeys,
            ScreenPageMenuSetupOptionsItem.Network,
            ScreenPageMenuSetupOptionsItem.Daw
        };
        /// <summary>
        /// Tools items removed while no connection is active. These are the three items that
        /// CreateToolItemLogicFunctions builds toggles for.
        /// </summary>
        private readonly List<ScreenPageMenuToolsItem> m_toolsMenuDisallowedNoConnection = new List<ScreenPageMenuToolsItem>
        {
            ScreenPageMenuToolsItem.TalkbackGroups,
            ScreenPageMenuToolsItem.SignalSwitcher,
            ScreenPageMenuToolsItem.EventManager
        };

        /// <summary>
        /// Stored so that the handlers can reach across functions: each AllowedChangedEvent handler
        /// below changes the allowed values or the disabled state of a different function than the
        /// one that raised it.
        /// </summary>
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem> m_rootItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem> m_setupItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem> m_optionsItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupFileManagerItem> m_fileManagerItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuToolsItem> m_toolsItemFunction;
        /// <summary>
        /// Last connectivity mode received. It holds the enum's default value until
        /// ConnectionModeChangedHandler first runs, and only ConnectionModeUpdate reads it.
        /// </summary>
        private ConnectivityMode m_curConnectivityMode;
        /// <summary>
        /// Starts false. A first report of an inactive connection therefore changes nothing in
        /// ConnectionActiveChangedHandler, and only a report of true does any work.
        /// </summary>
        private bool m_connectionActive;
        /// <summary>
        /// Ids of all six enum functions, in creation order. The list is handed to
        /// ScreenPageMenuHistory once it is complete.
        /// </summary>
        private readonly List<FunctionId> m_menuEnumFunctionIds = new List<FunctionId>();

        #endregion

        #region public methods

        /// <summary>
        /// Fields are assigned before the connectivity and physical-model subscriptions are added,
        /// so those handlers never see an unassigned function. The constructor does not read the
        /// current connection state. It is applied only by later events, or by the physical model
        /// switching to TempestPC.
        /// </summary>
        public LiveScreenPageMenuSetup()
        {
            // Root starts on ChannelView. Unlike the others, its primaryText has a single entry.
            m_rootItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem>("ScreenPageMenuRootItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "Root" },
                defaultValue: ScreenPageMenuRootItem.ChannelView, model: this);
            this.m_rootItemFunction.AllowedChangedEvent += this.RootAllowedChangedEvent;
            // The id is read from GenericAssignerFunction right after construction, so the id list
            // matches creation order: root, setup, options, file manager, tools, system/power.
            m_menuEnumFunctionIds.Add(m_rootItemFunction.GenericAssignerFunction.Id);

            m_setupItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem>("ScreenPageMenuSetupItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "Stup", "Setup" },
                defaultValue: ScreenPageMenuSetupItem.Options, model: this);
            this.m_setupItemFunction.AllowedChangedEvent += this.SetupAllowedChangedEvent;
            m_menuEnumFunctionIds.Add(m_setupItemFunction.GenericAssignerFunction.Id);

            m_optionsItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem>("ScreenPageMenuSetupOptionsItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "StOp", "Setup Options" },
                defaultValue: ScreenPageMenuSetupOptionsItem.Console, model: this);
            this.m_optionsItemFunction.AllowedChangedEvent += this.OptionsAllowedChangedEvent;
            m_menuEnumFunctionIds.Add(m_optionsItemFunction.GenericAssignerFunction.Id);

            m_fileManagerItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupFileManagerItem>("ScreenPageMenuSetupFileManagerItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "FiMa", "File Manager" },
                defaultValue: ScreenPageMenuSetupFileManagerItem.PatchManager, model: this);
            this.m_fileManagerItemFunction.AllowedChangedEvent += this.FileManagerAllowedChangedEvent;
            m_menuEnumFunctionIds.Add(m_fileManagerItemFunction.GenericAssignerFunction.Id);

            m_toolsItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuToolsItem>("ScreenPageMenuToolsItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "Tls", "Tools" },
                defaultValue: ScreenPageMenuToolsItem.TalkbackGroups, model: this);
            this.m_toolsItemFunction.AllowedChangedEvent += this.ToolsAllowedChangedEvent;
            m_menuEnumFunctionIds.Add(m_toolsItemFunction.GenericAssignerFunction.Id);

            // The system/power function is kept only as a local and gets no AllowedChangedEvent
            // handler. Only its id is recorded, and no handler here changes its allowed values or
            // disabled state.
            var functionItem = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupSystemPowerItem>("ScreenPageMenuSetupSystemPowerItem",
                AssignerRegularity.PerConsole, primaryText: new[] { "SyPw", "System/Power" },
                defaultValue: ScreenPageMenuSetupSystemPowerItem.System, model: this);
            m_menuEnumFunctionIds.Add(functionItem.GenericAssignerFunction.Id);

            // Constructed only after all six ids are in the list. The instance is not stored here,
            // so it is created for what its constructor does with that list.
            new ScreenPageMenuHistory(m_menuEnumFunctionIds);

            // Both events call the handlers that update m_connectionActive and
            // m_curConnectivityMode and then recompute the allowed sets.
            Singleton<Connectivity>.Instance.ActiveConnectionChanged += this.OnActiveConnectionChanged;
            Singleton<Connectivity>.Instance.ConnectivityModeChanged += this.OnConnectivityModeChanged;

            // set the disabled states
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged += CurrentPhysicalModelOnValueChanged;
        }

        /// <summary>
        /// Not called by the constructor, so the owner must call it to get softkey toggles and
        /// straight-through functions. Each call constructs a new set of these objects, because the
        /// Create methods keep no state.
        /// </summary>
        public void CreateSoftKeyFunctions()
        {
            CreateRootLogicFunctions();
            CreateSetupItemLogicFunctions();
            CreateOptionsItemLogicFunctions();
            CreateFileManagerItemLogicFunctions();
            CreateToolItemLogicFunctions();
        }

        /// <summary>
        /// Acts only when the model becomes TempestPC. Any other model value leaves the menus as
        /// they are.
        /// </summary>
        private void CurrentPhysicalModelOnValueChanged(object sender, EventArgs eventArgs)
        {
            if (PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue() == PhysicalModel.TempestPC)
            {
                // The active flag is pushed first, because ConnectionModeUpdate does nothing until
                // m_connectionActive is true. At this point ConnectionActiveChangedHandler runs
                // ConnectionModeUpdate with the previously stored mode. The next line then stores
                // the real mode and runs ConnectionModeUpdate again, so the final allowed sets
                // reflect the current mode.
                this.ConnectionActiveChangedHandler(Singleton<Connectivity>.Instance.ConnectionActive);
                this.ConnectionModeChangedHandler(Singleton<Connectivity>.Instance.Mode);
                // Selects Remote in the options menu whatever the connection state. Remote is
                // never removed by this class, so this selection never targets an item removed
                // here.
                m_optionsItemFunction.SetValue(EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>.GetEnumValueEventArgs(ScreenPageMenuSetupOptionsItem.Remote));
            }
        }

        /// <summary>
        /// Only root selections are inspected. Other value types pass through without side effects.
        /// </summary>
        public override bool UserInput(ValueEventArgs args)
        {
            if (args is EnumValueEventArgs<ScreenPageMenuRootItem> rootItemEnum)
            {
                // Selecting Setup while the setup submenu is on SystemPower resets the setup
                // function. For example, root → Setup with setup on SystemPower calls Reset, but
                // root → Setup with setup on IO leaves IO.
                if (rootItemEnum.EnumValue == ScreenPageMenuRootItem.Setup
                    && m_setupItemFunction.CurrentEnumValue.EnumValue == ScreenPageMenuSetupItem.SystemPower)
                {
                    m_setupItemFunction.Reset();
                }
            }
            // Returns true for every argument, including those this method ignores.
            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Setup's presence in the root allowed set drives the disabled state of the setup, options
        /// and file manager functions together. For example, removing Setup from the root disables
        /// all three, and adding it back enables all three. The tools function is not affected
        /// here.
        /// </summary>
        private void RootAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuRootItem> e)
        {
            var disabled = !e.EnumHashSet.Contains(ScreenPageMenuRootItem.Setup);

            this.m_setupItemFunction.SetFunctionDisabled(disabled);
            this.m_optionsItemFunction.SetFunctionDisabled(disabled);
            this.m_fileManagerItemFunction.SetFunctionDisabled(disabled);
        }

        /// <summary>
        /// An empty setup set takes Setup out of the root menu, which can in turn raise
        /// RootAllowedChangedEvent. A non-empty set puts it back.
        /// </summary>
        private void SetupAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupItem> e)
        {
            if (e.EnumHashSet.Count == 0)
            {
                this.m_rootItemFunction.RemoveAllowedEnumValues(new[] { ScreenPageMenuRootItem.Setup });
            }
            else
            {
                this.m_rootItemFunction.AddAllowedEnumValues(new[] { ScreenPageMenuRootItem.Setup });
            }

            // Worked case: an allowed set of {Options, MelleNor} keeps Setup in the root, enables
            // the options function and disables the file manager function, because FileManager is
            // missing.
            this.m_optionsItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuSetupItem.Options));
            this.m_fileManagerItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuSetupItem.FileManager));
        }

        /// <summary>
        /// Carries an emptied options menu up one level by removing Options from the setup menu.
        /// That may empty the setup set and so remove Setup from the root through
        /// SetupAllowedChangedEvent.
        /// </summary>
        private void OptionsAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupOptionsItem> e)
        {
            if (e.EnumHashSet.Count == 0)
            {
                this.m_setupItemFunction.RemoveAllowedEnumValues(new[] { ScreenPageMenuSetupItem.Options });
            }
            else
            {
                this.m_setupItemFunction.AddAllowedEnumValues(new[] { ScreenPageMenuSetupItem.Options });
            }
        }

        /// <summary>
        /// Same upward step as for options: an empty file manager set removes FileManager from the
        /// setup menu, and a non-empty set restores it.
        /// </summary>
        private void FileManagerAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupFileManagerItem> e)
        {
            if (e.EnumHashSet.Count == 0)
            {
                this.m_setupItemFunction.RemoveAllowedEnumValues(new[] { ScreenPageMenuSetupItem.FileManager });
            }
            else
            {
                this.m_setupItemFunction.AddAllowedEnumValues(new[] { ScreenPageMenuSetupItem.FileManager });
            }
        }

        /// <summary>
        /// Tools hangs directly off the root, so an empty tools set removes Tools from the root
        /// menu and any non-empty set restores it.
        /// </summary>
        private void ToolsAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuToolsItem> e)
        {
            if (e.EnumHashSet.Count == 0)
            {
                this.m_rootItemFunction.RemoveAllowedEnumValues(new[] { ScreenPageMenuRootItem.Tools });
            }
            else
            {
                this.m_rootItemFunction.AddAllowedEnumValues(new[] { ScreenPageMenuRootItem.Tools });
            }
        }

        /// <summary>
        /// Stores the mode before recomputing so that ConnectionModeUpdate sees the new value. The
        /// mode is stored even while inactive and takes effect once the connection becomes active.
        /// </summary>
        private void ConnectionModeChangedHandler(ConnectivityMode mode)
        {
            this.m_curConnectivityMode = mode;
            this.ConnectionModeUpdate();
        }

        /// <summary>
        /// Unwraps the Connectivity event and passes the mode to ConnectionModeChangedHandler.
        /// </summary>
        private void OnConnectivityModeChanged(object sender, ConnectivitySetter.ConnectivityModeChangedEventArgs e)
        {
            this.ConnectionModeChangedHandler(e.ConnectivityMode);
        }

        /// <summary>
        /// Repeated reports of the same state are ignored, so the add/remove calls and the forced
        /// selection below run once per real transition.
        /// </summary>
        private void ConnectionActiveChangedHandler(bool active)
        {
            if (active != m_connectionActive)
            {
                m_connectionActive = active;

                // Order matters. ConnectionActiveUpdate restores every no-connection item,
                // including LayerManager, FileManager, System, Network and Daw.
                // ConnectionModeUpdate then removes the remote-mode subset again if the mode is
                // RemoteSurface. Reversing the two calls would leave those items allowed in
                // RemoteSurface mode.
                ConnectionActiveUpdate();
                ConnectionModeUpdate();

                // Runs after the allowed sets have been reduced. Each target is absent from the
                // no-connection lists: Setup in the root, Options in setup, and Remote in options.
                if (!this.m_connectionActive)
                {
                    this.m_rootItemFunction.SetValue(EnumValueEventArgs<ScreenPageMenuRootItem>.GetEnumValueEventArgs(ScreenPageMenuRootItem.Setup));
                    this.m_setupItemFunction.SetValue(EnumValueEventArgs<ScreenPageMenuSetupItem>.GetEnumValueEventArgs(ScreenPageMenuSetupItem.Options));
                    this.m_optionsItemFunction.SetValue(EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>.GetEnumValueEventArgs(ScreenPageMenuSetupOptionsItem.Remote));
                }
            }
        }

        /// <summary>
        /// Unwraps the Connectivity event and passes the active flag to
        /// ConnectionActiveChangedHandler.
        /// </summary>
        private void OnActiveConnectionChanged(object sender, ConnectivitySetter.ActiveConnectionStateEventArgs e)
        {
            this.ConnectionActiveChangedHandler(e.ActiveConnection);
        }

        /// <summary>
        /// Does nothing while inactive, because every remote-mode item is also a no-connection item
        /// and is already removed then.
        /// </summary>
        private void ConnectionModeUpdate()
        {
            if (this.m_connectionActive)
            {
                // Worked case: active with RemoteSurface removes System, Network and Daw from
                // options and LayerManager and FileManager from setup. Any other mode adds those
                // same five back.
                if (this.m_curConnectivityMode == ConnectivityMode.RemoteSurface)
                {
                    this.m_optionsItemFunction.RemoveAllowedEnumValues(this.m_optionsMenuDisallowedRemoteMode);
                    this.m_setupItemFunction.RemoveAllowedEnumValues(this.m_setupMenuDisallowedRemoteMode);
                }
                else
                {
                    this.m_optionsItemFunction.AddAllowedEnumValues(this.m_optionsMenuDisallowedRemoteMode);
                    this.m_setupItemFunction.AddAllowedEnumValues(this.m_setupMenuDisallowedRemoteMode);
                }
            }
        }

        /// <summary>
        /// Adds or removes the four no-connection lists as a whole, based only on
        /// m_connectionActive. Restoring them does not account for RemoteSurface mode, which is why
        /// ConnectionModeUpdate must follow this call.
        /// </summary>
        private void ConnectionActiveUpdate()
        {
            if (this.m_connectionActive)
            {
                this.m_rootItemFunction.AddAllowedEnumValues(this.m_rootMenuDisallowedNoConnection);
                this.m_setupItemFunction.AddAllowedEnumValues(this.m_setupMenuDisallowedNoConnection);
                this.m_optionsItemFunction.AddAllowedEnumValues(this.m_optionsMenuDisallowedNoConnection);
                this.m_toolsItemFunction.AddAllowedEnumValues(this.m_toolsMenuDisallowedNoConnection);
            }
            else
            {
                this.m_rootItemFunction.RemoveAllowedEnumValues(this.m_rootMenuDisallowedNoConnection);
                this.m_setupItemFunction.RemoveAllowedEnumValues(this.m_setupMenuDisallowedNoConnection);
                this.m_optionsItemFunction.RemoveAllowedEnumValues(this.m_optionsMenuDisallowedNoConnection);
                this.m_toolsItemFunction.RemoveAllowedEnumValues(this.m_toolsMenuDisallowedNoConnection);
            }
        }

        /// <summary>
        /// Builds one toggle per root item, with ResetMenuSelection as the paired value and a short
        /// and long label. It then wraps each toggle's id in a StraightThroughFunction under a
        /// ScreenPageRootItem.* id. The Tools toggle gets no straight-through id in this method.
        /// None of the objects are kept, so each is created only for what its constructor does.
        /// </summary>
        private static void CreateRootLogicFunctions()
        {
            // Every toggle here takes PerConsole, 0, 0, its own ScreenPageSoftkeyMenuSelection
            // value, ScreenPageResetMenuSelection, a label array and false. Only the name, the
            // selection value and the labels differ between toggles.
            var channelViewFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemChannelView",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemChannelView, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Chan", "Channel View" }, false);

            var setupFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemSetup",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemSetup, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Stup", "Setup" }, false);

            var automationFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemAutomation",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemAutomation, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Auto", "Automation" }, false);

            var overviewFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemOverview",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemOverview, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Over", "Overview" }, false);

            var effectsFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemEffects",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemEffects, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "FX", "Effects" }, false);

            var matrixFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemMatrix",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemMatrix, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Mtx", "Matrix" }, false);

            var screenQueryFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemScreenQuery",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemScreenQuery, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Scrn Qry", "Screen Query" }, false);

            var toolsFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageMenuRootItemTools",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemTools, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Tls", "Tools" }, false);

            // new straight through functions
            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.ChannelView",
                AssignerRegularity.PerConsole, 0, 0), channelViewFunction.Id, null, null, true);

            // Each StraightThroughFunction receives a new FunctionId and the target toggle's Id,
            // with null, null and true for its remaining parameters.
            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.Setup",
                AssignerRegularity.PerConsole, 0, 0), setupFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.Automation",
                AssignerRegularity.PerConsole, 0, 0), automationFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.Overview",
                AssignerRegularity.PerConsole, 0, 0), overviewFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.Effects",
                AssignerRegularity.PerConsole, 0, 0), effectsFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.Matrix",
                AssignerRegularity.PerConsole, 0, 0), matrixFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.ScreenQuery",
                AssignerRegularity.PerConsole, 0, 0), screenQueryFunction.Id, null, null, true);
        }

        /// <summary>
        /// Setup submenu toggles. Straight-through ids in the ScreenPageSetupItem.* form are
        /// created for ConsoleConfiguration, LayerManager, IO and MelleNor, but not for the file
        /// manager toggle.
        /// </summary>
        private static void CreateSetupItemLogicFunctions()
        {
            var consoleConfigurationFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupItemConsoleConfiguration",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemConsoleConfiguration, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Cfig", "Console Configuration" }, false);

            var layerManagerFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupItemLayerManager",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemLayerManager, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "LM", "Layer Manager" }, false);

            var ioFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupItemIO",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemIO, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "IO", "I/O" }, false);

            // MelleNor keeps its name in the function id and selection value, while its labels
            // read XY Routing.
            var melleNorFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupItemMelleNor",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemMelleNor, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "XYRt", "XY Routing" }, false);

            var fileManagerFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupItemFileManager",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemFileManager, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "File", "File Manager" }, false);

            // new straight through functions
            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.ConsoleConfiguration",
                AssignerRegularity.PerConsole, 0, 0), consoleConfigurationFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.LayerManager",
                AssignerRegularity.PerConsole, 0, 0), layerManagerFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.IO",
                AssignerRegularity.PerConsole, 0, 0), ioFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.MelleNor",
                AssignerRegularity.PerConsole, 0, 0), melleNorFunction.Id, null, null, true);
        }

        /// <summary>
        /// Options submenu toggles for eight items. Straight-through ids in the
        /// ScreenPageSetupOptionsItem.* form are created for Console, System, Surface, User, Remote
        /// and Network only.
        /// </summary>
        private static void CreateOptionsItemLogicFunctions()
        {
            var consoleFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemConsole",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemConsole, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Cnsl", "Console" }, false);

            var systemFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemSystem",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemSystem, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Syst", "System" }, false);

            var surfaceFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemSurface",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemSurface, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Srfc", "Surface" }, false);

            // User and Daw have a single label, while the other options toggles carry both a short
            // and a long label.
            var userFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemUser",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemUser, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "User" }, false);

            var userKeysFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemUserKeys",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemUserKeys, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "UKey", "User Keys" }, false);

            var remoteFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemRemote",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemRemote, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Rmte", "Remote" }, false);

            var networkFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemNetwork",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemNetwork, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Ntwk", "Network" }, false);

            var dawFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemDaw",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemDaw, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "DAW" }, false);

            var externalControlFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupOptionsItemExternalControl",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemExternalControl, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Ext", "External Control" }, false);

            // new straight through functions
            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.Console",
                AssignerRegularity.PerConsole, 0, 0), consoleFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.System",
                AssignerRegularity.PerConsole, 0, 0), systemFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.Surface",
                AssignerRegularity.PerConsole, 0, 0), surfaceFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.User",
                AssignerRegularity.PerConsole, 0, 0), userFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.Remote",
                AssignerRegularity.PerConsole, 0, 0), remoteFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupOptionsItem.Network",
                AssignerRegularity.PerConsole, 0, 0), networkFunction.Id, null, null, true);
        }

        /// <summary>
        /// File manager toggles for PatchManager, Presets and Showfiles. Only Presets and Showfiles
        /// get straight-through ids, and those ids use the ScreenPageSetupItem.* prefix.
        /// </summary>
        private static void CreateFileManagerItemLogicFunctions()
        {
            var patchManagerFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupFileManagerItemPatchManager",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemPatchManager, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "PaMa", "Patch Manager" }, false);

            var presetsFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupFileManagerItemPresets",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemPresets, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Pre", "Presets" }, false);

            var showfilesFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullSetupFileManagerItemShowfiles",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemShowfiles, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Show", "Showfiles" }, false);

            // new straight through functions
            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.Presets",
                AssignerRegularity.PerConsole, 0, 0), presetsFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.Showfiles",
                AssignerRegularity.PerConsole, 0, 0), showfilesFunction.Id, null, null, true);
        }

        /// <summary>
        /// Tools toggles for TalkbackGroups, SignalSwitcher and EventManager, the same three items
        /// as m_toolsMenuDisallowedNoConnection. EventManager gets no straight-through id in this
        /// method.
        /// </summary>
        private static void CreateToolItemLogicFunctions()
        {
            var talkbackGroupsFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullToolsItemTalkbackGroups",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemTalkbackGroups, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "TB Groups", "Talkback Groups" }, false);

            var signalSwitcherFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullToolsItemSignalSwitcher",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemSignalSwitcher, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Sgn Sw", "Signal Switcher" }, false);

            var eventManagerFunction = new ToggleUserMenuSelectionFunction<ScreenPageSoftkeyMenuSelection>(
                "ScreenPageFullToolsItemEventManager",
                AssignerRegularity.PerConsole, 0, 0,
                ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemEventManager, ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection, new[] { "Evt Mgr", "Event Manager" }, false);

            // The talkback groups toggle is reachable through two straight-through ids, this one
            // and the next.
            new StraightThroughFunction(new FunctionId("ScreenPageSetupItem.TalkbackGroups",
                AssignerRegularity.PerConsole, 0, 0), talkbackGroupsFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageFullSetupItemTalkbackGroups",
                AssignerRegularity.PerConsole, 0, 0), talkbackGroupsFunction.Id, null, null, true);

            // As with talkback groups, the signal switcher toggle gets two straight-through ids,
            // one in the ScreenPageRootItem.* form and one matching the menu-item naming.
            new StraightThroughFunction(new FunctionId("ScreenPageRootItem.SignalSwitcher",
                AssignerRegularity.PerConsole, 0, 0), signalSwitcherFunction.Id, null, null, true);

            new StraightThroughFunction(new FunctionId("ScreenPageMenuRootItemSignalSwitcher",
                AssignerRegularity.PerConsole, 0, 0), signalSwitcherFunction.Id, null, null, true);
        }

        #endregion
    }
}
