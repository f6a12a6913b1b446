namespace PRIRORA.FrontPanel.AssignerFunctions.ScreenPageMenu
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using NetworkTypes;
    using AssignerLib;
    using Severity;
    using UtilsLib;

    #endregion

    /// <summary>
    /// Class <see cref="ScreenPageMenuHistory"/> declaration.
    /// Derives from the <see cref="object" />
    /// </summary>
    public class ScreenPageMenuHistory
    {
        #region Fields

        /// <summary>
        /// The current <see cref="ScreenPageMenuRootItem" /> selected.
        /// </summary>
        private ScreenPageMenuRootItem m_currentScreenPageMenuRootItem = ScreenPageMenuRootItem.ChannelView;

        /// <summary>
        /// The current <see cref="ScreenPageMenuSetupItem" /> selected.
        /// </summary>
        private ScreenPageMenuSetupItem m_currentScreenPageMenuSetupItem = ScreenPageMenuSetupItem.Options;

        /// <summary>
        /// The current <see cref="ScreenPageMenuSetupOptionsItem" /> selected.
        /// </summary>
        private ScreenPageMenuSetupOptionsItem m_currentScreenPageMenuSetupOptionsItem = ScreenPageMenuSetupOptionsItem.Console;

        /// <summary>
        /// The current <see cref="ScreenPageMenuSetupFileManagerItem" /> selected.
        /// </summary>
        private ScreenPageMenuSetupFileManagerItem m_currentScreenPageMenuSetupFileManagerItem = ScreenPageMenuSetupFileManagerItem.PatchManager;

        /// <summary>
        /// The current <see cref="ScreenPageMenuToolsItem" /> selected.
        /// </summary>
        private ScreenPageMenuToolsItem m_currentScreenPageMenuToolsItem;

        /// <summary>
        /// The current <see cref="ScreenPageMenuSetupSystemPowerItem" /> selected.
        /// </summary>
        private ScreenPageMenuSetupSystemPowerItem m_currentScreenPageMenuSystemPowerItem;
        
        /// <summary>
        /// flag to to indicate whether more than one control is being activated.
        /// </summary>
        private bool m_multiControlActivation = false;

        /// <summary>
        /// Holds the previously selected menu.
        /// </summary>
        private ScreenPageSoftkeyMenuSelection m_lastScreenPageMenuSelected = ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemChannelView;

        /// <summary>
        /// The current menu selection used to highlight an active softkey button.
        /// </summary>
        private ScreenPageSoftkeyMenuSelection m_currentScreenPageMenuSelected = ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemChannelView;
        
        /// <summary>
        /// The collection of <see cref="ScreenPageMenuHistoryControl"/> 
        /// </summary>
        private readonly Dictionary<string, ScreenPageMenuHistoryControl> m_screenPageControls;

        /// <summary>
        /// <see cref="Dictionary{T,TValue}"/> to store a list of the named <see cref="ScreenPageMenu"/> controls to be activated.
        /// </summary>
        private Dictionary<ScreenPageSoftkeyMenuSelection, List<ScreenPageMenuCrossReferenceBase>> m_menuActivationSelection;

        /// <summary>
        /// The lock object which ensures that the different menu actions do not interfere with each other
        /// </summary>
        private readonly object m_menuSelectionLock = new object();

        /// <summary>
        /// Stores an <see cref="AssignerFunction" /> for the whole class.
        /// </summary>
        private readonly ScreenPageMenuHistoryFunction m_historyFunction;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenPageMenuHistory" /> class.
        /// </summary>
        /// <param name="enumMenuFunctions">The enum menu functions.</param>
        public ScreenPageMenuHistory(IReadOnlyCollection<FunctionId> enumMenuFunctions)
        {
            // The activation table must exist before any control is assigned, because
            // StoreCurrentMenuSelection reads it and can run as soon as a control is connected.
            this.CreateActivationMenuSelectionList();

            // None is passed as the reset value, so an Input of
            // ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection means "go back to the previous menu" rather than
            // "open a menu".
            this.m_historyFunction = new ScreenPageMenuHistoryFunction(
                "ScreenPageMenuHistory",
                AssignerRegularity.PerConsole,
                0,
                0,
                EnumValueEventArgs<ScreenPageSoftkeyMenuSelection>.GetEnumValueEventArgs(this.m_currentScreenPageMenuSelected),
                ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection,
                this);

            // Keys are the plain function names, without the "Control" suffix given to the control
            // itself. ActivateMenuSelection looks controls up by ScreenPageMenuEnumString, so
            // those strings must match these names exactly.
            this.m_screenPageControls = new Dictionary<string, ScreenPageMenuHistoryControl>(enumMenuFunctions.Count);
            foreach (var function in enumMenuFunctions)
            {
                var controlInput = new ScreenPageMenuHistoryControl(
                    function.Name + "Control",
                    function.Regularity,
                    function.Regular,
                    function.Index,
                    this);

                // The history function and the activation table are both built above, so a Display
                // callback raised during assignment finds them ready.
                Assigner.TheAssigner.AssignById(controlInput, function);
                // Dictionary.Add throws if two functions share a name, so every menu function name
                // must be unique.
                this.m_screenPageControls.Add(function.Name, controlInput);
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Called when minigraphics to be displayed using supplied data.
        /// </summary>
        /// <param name="e">Event specific data instance.</param>
        private void StoreCurrentMenuSelection(ValueEventArgs e)
        {
            // An empty string means "nothing to report". It stays empty for unsupported event
            // types and for child selections whose parent breadcrumb is not open, and then nothing
            // is sent.
            var passToSoftkeys = string.Empty;

            var rootMenuData = e as EnumValueEventArgs<ScreenPageMenuRootItem>;

            // if the ScreenPageMenuRootItem enum is being selected
            if (rootMenuData != null)
            {
                // The root item is stored before the sub-menu checks below. Those checks compare
                // against it, so any later Setup or Tools child selection is judged against this
                // value.
                this.m_currentScreenPageMenuRootItem = rootMenuData.EnumValue;

                // if selecting the Setup menu then look to that menu for the symbol to use
                if (rootMenuData.EnumValueName.Equals("Setup"))
                {
                    // Reopening Setup shows the deepest remembered selection. For example, Setup
                    // with Options and NetworkAdapter remembered gives
                    // "ScreenPageMenuSetupOptionsItem.Network".
                    if (this.m_currentScreenPageMenuSetupItem == ScreenPageMenuSetupItem.Options)
                    {
                        passToSoftkeys = nameof(ScreenPageMenuSetupOptionsItem) + "." + this.m_currentScreenPageMenuSetupOptionsItem;
                    }
                    else if (this.m_currentScreenPageMenuSetupItem == ScreenPageMenuSetupItem.FileManager)
                    {
                        passToSoftkeys = nameof(ScreenPageMenuSetupFileManagerItem) + "." + this.m_currentScreenPageMenuSetupFileManagerItem;
                    }
                    else if (this.m_currentScreenPageMenuSetupItem == ScreenPageMenuSetupItem.SystemPower)
                    {
                        passToSoftkeys = nameof(ScreenPageMenuSetupSystemPowerItem) + "." + this.m_currentScreenPageMenuSystemPowerItem;
                    }
                    else
                    {
                        // Setup items with no third level, such as Status, use their own symbol,
                        // for example "ScreenPageMenuSetupItem.ConsoleConfiguration".
                        passToSoftkeys = nameof(ScreenPageMenuSetupItem) + "." + this.m_currentScreenPageMenuSetupItem;
                    }
                }

                // if selecting the Tools menu then look to that menu for the symbol to use
                else if (rootMenuData.EnumValueName.Equals("Tools"))
                {
                    passToSoftkeys = nameof(ScreenPageMenuToolsItem) + "." + this.m_currentScreenPageMenuToolsItem;
                }
                // if selecting any other root menu item then display the root menu item symbol
                else
                {
                    // For example, CustomHotkeys gives "ScreenPageMenuRootItem.ChannelView",
                    // which the lookup below maps to MenusHotkeys.
                    passToSoftkeys = nameof(ScreenPageMenuRootItem) + "." + rootMenuData.EnumValueName;
                }
            }
            else
            {
                var setupMenuData = e as EnumValueEventArgs<ScreenPageMenuSetupItem>;

                // if the ScreenPageMenuSetupItem menu enum is being selected
                if (setupMenuData != null)
                {
                    // and the Setup breadcrumb is selected
                    if (this.m_currentScreenPageMenuRootItem == ScreenPageMenuRootItem.Setup)
                    {
                        // update the current Setup menu item and
                        // send the symbol if it isn't the placeholder (ScreenPageMenuSetupItem.Options), to the Setup menu for the breadcrumb button
                        this.m_currentScreenPageMenuSetupItem = setupMenuData.EnumValue;

                        // Options is a placeholder with no softkey of its own, so the remembered
                        // Options child is reported instead.
                        if (setupMenuData.EnumValue == ScreenPageMenuSetupItem.Options)
                        {
                            passToSoftkeys = nameof(ScreenPageMenuSetupOptionsItem) + "." + this.m_currentScreenPageMenuSetupOptionsItem;
                        }
                        else
                        {
                            // FileManager gives "ScreenPageMenuSetupItem.FileManager". That symbol
                            // appears in several activation lists, so the menu chosen below is the
                            // first one the dictionary enumerates.
                            passToSoftkeys = nameof(ScreenPageMenuSetupItem) + "." + setupMenuData.EnumValueName;
                        }
                    }
                }
                else
                {
                    // This level is only accepted while both Setup and Options are open. Otherwise
                    // the selection is neither stored nor sent.
                    var setupOptionsData = e as EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>;

                    // if the ScreenPageMenuSetupOptionsItem menu enum is being selected
                    if (setupOptionsData != null)
                    {
                        // and the Setup and Options breadcrumbs are selected
                        if ((this.m_currentScreenPageMenuRootItem == ScreenPageMenuRootItem.Setup) &&
                            (this.m_currentScreenPageMenuSetupItem == ScreenPageMenuSetupItem.Options))
                        {
                            // update the current Setup Options menu item and
                            // send the symbol to the Setup Options menu for the breadcrumb button
                            this.m_currentScreenPageMenuSetupOptionsItem = setupOptionsData.EnumValue;
                            passToSoftkeys = nameof(ScreenPageMenuSetupOptionsItem) + "." + setupOptionsData.EnumValueName;
                        }
                    }
                    else
                    {
                        // This level is only accepted while both Setup and FileManager are open.
                        var setupFileManagerData = e as EnumValueEventArgs<ScreenPageMenuSetupFileManagerItem>;

                        // if the ScreenPageMenuSetupFileManagerItem menu enum is being selected
                        if (setupFileManagerData != null)
                        {
                            // and the Setup and FileManager breadcrumbs are selected
                            if ((this.m_currentScreenPageMenuRootItem == ScreenPageMenuRootItem.Setup) &&
                                this.m_currentScreenPageMenuSetupItem == ScreenPageMenuSetupItem.FileManager)
                            {
                                // update the current Setup File Manager menu item and
                                // send the symbol to the Setup File Manager menu for the breadcrumb button
                                this.m_currentScreenPageMenuSetupFileManagerItem = setupFileManagerData.EnumValue;
                                passToSoftkeys = nameof(ScreenPageMenuSetupFileManagerItem) + "." + setupFileManagerData.EnumValueName;
                            }
                        }
                        else
                        {
                            // This level is only accepted while the Tools root is open.
                            var toolsMenuData = e as EnumValueEventArgs<ScreenPageMenuToolsItem>;

                            // if the ScreenPageMenuToolsItem menu enum is being selected
                            if (toolsMenuData != null)
                            {
                                // and the Tools breadcrumb is selected
                                if (this.m_currentScreenPageMenuRootItem == ScreenPageMenuRootItem.Tools)
                                {
                                    // update the current Tools menu item and
                                    // send the symbol the Tools menu for the breadcrumb button
                                    this.m_currentScreenPageMenuToolsItem = toolsMenuData.EnumValue;
                                    passToSoftkeys = nameof(ScreenPageMenuToolsItem) + "." + toolsMenuData.EnumValueName;
                                }
                            }
                            else
                            {
                                // Only the root item is checked here; the current Setup item is
                                // not. A System Power selection is therefore stored whenever Setup
                                // is the root.
                                var systemPowerData = e as EnumValueEventArgs<ScreenPageMenuSetupSystemPowerItem>;

                                // if the ScreenPageMenuSetupSystemPowerItem menu enum is being selected
                                if (systemPowerData != null)
                                {
                                    // and the Setup breadcrumb is selected
                                    if (this.m_currentScreenPageMenuRootItem == ScreenPageMenuRootItem.Setup)
                                    {
                                        // update the current System Power menu item and
                                        // send symbol to the System Power menu for the breadcrumb button
                                        this.m_currentScreenPageMenuSystemPowerItem = systemPowerData.EnumValue;
                                        passToSoftkeys = nameof(ScreenPageMenuSetupSystemPowerItem) + "." + systemPowerData.EnumValueName;
                                    }
                                }
                                else
                                {
                                    // Unsupported event types are only traced; passToSoftkeys
                                    // stays empty, so no menu state changes.
                                    ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        String.Format(
                                            "StoreCurrentMenuSelection() called but ValueEventArgs ({0}) isn't a supported type",
                                            e.GetType()));
                                }
                            }
                        }
                    }
                }
            }

            // if a symbol has been sent then try to determine the cross reference between menu selection and softkey menu
            if (!string.IsNullOrWhiteSpace(passToSoftkeys))
            {
                // ensure the toggle is off - allows a menu item to be launched twice to toggle on/off settings
                var menuToSend = ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection;

                // get the current Screen Page MenuSelection Type 
                foreach (var menuItem in this.m_menuActivationSelection)
                {
                    // Each symbol is matched against the full "EnumType.Member" names in every
                    // activation list. The first list that contains it decides the softkey menu. A
                    // symbol in no list leaves menuToSend as None.
                    if (menuItem.Value.Any(menuItem1 => menuItem1.ScreenPageMenuEnumFullName.Equals(passToSoftkeys)))
                    {
                        // Enumeration order decides ties. Lists that share a level, such as the
                        // FileManager entry, resolve to whichever key comes first.
                        menuToSend = menuItem.Key;
                        break;
                    }
                }

                // This trace records the outcome even when no list matched.
                ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"StoreCurrentMenuSelection() toggle {menuToSend}");

                // if the current menu selection has changed and the pass to softkeys isn't none and we're not in the middle of a mutli control activation
                if (menuToSend != ScreenPageSoftkeyMenuSelection.ScreenPageResetMenuSelection  &&  !this.m_multiControlActivation)
                {
                    // The last selection only moves on a real change. Selecting the same menu
                    // twice keeps the older entry, so reset still goes back to a different menu.
                    if (menuToSend != this.m_currentScreenPageMenuSelected)
                    {
                        // update the last menu selection with the current menu selection
                        this.m_lastScreenPageMenuSelected = this.m_currentScreenPageMenuSelected;

                        // now select the new menu
                        this.m_currentScreenPageMenuSelected = menuToSend;
                    }
                }

                ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                $"StoreCurrentMenuSelection() sending to displays multi {this.m_multiControlActivation} Current {this.m_currentScreenPageMenuSelected} Previous {this.m_lastScreenPageMenuSelected}");

                // This is sent even when menuToSend is None or unchanged, so the displays receive
                // the result of every accepted selection, including one from an intermediate
                // activation step.
                this.m_historyFunction.SendToDisplays(EnumValueEventArgs<ScreenPageSoftkeyMenuSelection>.GetEnumValueEventArgs(menuToSend));
            }
        }

        /// <summary>
        /// Resets the a menu item selection based on the last selected action.
        /// </summary>
        private void ResetMenuSelection()
        {
            // Reset does not pop a stack. It reactivates the single stored previous menu. If that
            // activation reports back through Display, current and last swap. For example, with
            // current MelleNor and last Hotkeys, a reset gives current Hotkeys and last
            // MelleNor, so repeated resets toggle between two menus.
            ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                $"ResetMenuSelection() menu to select {this.m_lastScreenPageMenuSelected}");

            // ensures that the menu that was selected last is activated.
            this.ActivateMenuSelection(this.m_lastScreenPageMenuSelected);
        }

        /// <summary>
        /// Activates the menu item selection based on the selected action.
        /// </summary>
        private void ActivateMenuSelection(ScreenPageSoftkeyMenuSelection menuToSelect)
        {
            ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                $"ActivateMenuSelection() menu to select {menuToSelect}");

            // ensure that we have the list of enum values to activate the selected menu item
            if (this.m_menuActivationSelection.TryGetValue(menuToSelect, out var controlsToActivate))
            {
                ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"ActivateMenuSelection() sending to {controlsToActivate.Count} controls");

                // check to see if we can access all of the controls we need
                var canAccessControls = true;
                // Every control is checked before any is sent, so a menu whose path cannot be
                // completed is never half opened. For example, Setup is not selected if the
                // Options control is missing.
                foreach (var menuItem in controlsToActivate)
                {
                    if (!this.m_screenPageControls.TryGetValue(menuItem.ScreenPageMenuEnumString, out var _))
                    {
                        canAccessControls = false;
                        break;
                    }
                }

                // This is only reached when every lookup succeeds, so the warning branch inside
                // the loop is expected to stay silent.
                if (canAccessControls)
                {
                    // set the flag to indicate whether we will be activating a batch of controls to update the menu
                    this.m_multiControlActivation = controlsToActivate.Count > 1;

                    //lock so that nothing else can interfere with the menu selection
                    lock (this.m_menuSelectionLock)
                    {
                        // for each control in the menu we need to select then send the control with the appropriate enum value
                        for (int i = 0; i < controlsToActivate.Count; i++)
                        {
                            // clear the multi control activation flag after the last control is activated
                            if (i == controlsToActivate.Count - 1)
                            {
                                this.m_multiControlActivation = false;
                            }

                            var menuItem = controlsToActivate[i];

                            if (this.m_screenPageControls.TryGetValue(menuItem.ScreenPageMenuEnumString, out var value))
                            {
                                // Each Send carries the enum value prepared by the cross reference
                                // entry for that level.
                                value.Send(menuItem.EnumValueEventArgs);
                            }
                            else
                            {
                                ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                                    TraceEventType.Warning,
                                    0,
                                    $"ActivateMenuSelection() invalid ScreenPageMenu enum {menuItem.ScreenPageMenuEnumString} for menu item {menuToSelect}");
                            }
                        }
                    }
                }
                else
                {
                    ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        $"ActivateMenuSelection() called unable to retrieve all controls for menu item {menuToSelect}");
                }
            }
            else
            {
                ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    $"ActivateMenuSelection() called for an invalid menu item {menuToSelect}");
            }
        }

        /// <summary>
        /// Called when prepare data changes, and data should be passed on to the output functions.
        /// </summary>
        /// <param name="e">Event type specific object to be passed.</param>
        private void ControlPrepareDataChanged(PrepareEventArgs e)
        {
            // Prepare data from any menu control is forwarded to the single history function, so
            // every control shares one output.
            HelperFunctions.PassOnPrepareData(e, this.m_historyFunction, false, true, true, true);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the menu activation selection list.
        /// </summary>
        private void CreateActivationMenuSelectionList()
        {
            // The number is only the initial capacity. Each key below must be added once; a second
            // Add with the same key throws.
            this.m_menuActivationSelection = new Dictionary<ScreenPageSoftkeyMenuSelection, List<ScreenPageMenuCrossReferenceBase>>(19);

            // Each list holds the breadcrumb path to open, from root to leaf.
            // StoreCurrentMenuSelection also uses these entries to map a displayed symbol back to
            // its softkey menu, so a list must contain the symbol that its menu reports.
            var menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.ChannelView)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemChannelView, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Automation)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemAutomation, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Overview)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemOverview, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.ScreenQuery)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemScreenQuery, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Effects)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemEffects, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Matrix)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageMenuRootItemMatrix, menuItemList);

            // Two-level Setup paths. The Setup root must come first, or the Setup item would be
            // rejected.
            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.ConsoleConfiguration),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemConsoleConfiguration, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.MelleNor),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemMelleNor, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.LayerManager),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemLayerManager, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.IO),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemIO, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.FileManager),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupItemFileManager, menuItemList);

            // Three-level Options paths must pass through ScreenPageMenuSetupItem.Options so the
            // option level is accepted.
            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Console),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemConsole, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.ExternalControl),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemExternalControl, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.UserKeys),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemUserKeys, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.System),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemSystem, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.User),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemUser, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Network),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemNetwork, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Remote),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemRemote, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Surface),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemSurface, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Daw),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupOptionsItemDaw, menuItemList);

            // Three-level FileManager paths pass through ScreenPageMenuSetupItem.FileManager so
            // the file manager level is accepted.
            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.FileManager),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupFileManagerItem>(ScreenPageMenuSetupFileManagerItem.Presets),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemPresets, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.FileManager),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupFileManagerItem>(ScreenPageMenuSetupFileManagerItem.Showfiles),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemShowfiles, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.FileManager),
                 new ScreenPageMenuCrossReference<ScreenPageMenuSetupFileManagerItem>(ScreenPageMenuSetupFileManagerItem.PatchManager),
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullSetupFileManagerItemPatchManager, menuItemList);

            // Tools paths need the Tools root before the tool item, because tool selections are
            // only accepted while Tools is the root.
            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Tools),
                 new ScreenPageMenuCrossReference<ScreenPageMenuToolsItem>(ScreenPageMenuToolsItem.TalkbackGroups)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemTalkbackGroups, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Tools),
                 new ScreenPageMenuCrossReference<ScreenPageMenuToolsItem>(ScreenPageMenuToolsItem.SignalSwitcher)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemSignalSwitcher, menuItemList);

            menuItemList = new List<ScreenPageMenuCrossReferenceBase>
            {
                 new ScreenPageMenuCrossReference<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Tools),
                 new ScreenPageMenuCrossReference<ScreenPageMenuToolsItem>(ScreenPageMenuToolsItem.EventManager)
            };
            this.m_menuActivationSelection.Add(ScreenPageSoftkeyMenuSelection.ScreenPageFullToolsItemEventManager, menuItemList);
        }

        #endregion

        #region ScreenPageMenuHistoryHelpers

        /// <summary>
        /// A class which to to load data from the modules produced from this helper class
        /// </summary>
        protected class ScreenPageMenuHistoryControl : AssignerControl
        {
            /// <summary>
            /// Stores a reference to the bridge class instance that owns this filter instance.
            /// </summary>
            private readonly ScreenPageMenuHistory m_adaptor;

            /// <summary>
            /// Initializes a new instance of the <see cref="ScreenPageMenuHistoryControl"/> class.
            /// </summary>
            /// <param name="controlName">Specifies the <see cref="AssignableControl.Name" />.</param>
            /// <param name="controlRegularity">Specifies the <see cref="AssignableControl.AssignerRegularity" />.</param>
            /// <param name="controlRegular">Specifies the <see cref="AssignableControl.Regular" />.</param>
            /// <param name="controlIndex">Specifies the <see cref="AssignableControl.Index" />.</param>
            /// <param name="adaptor">Reference to the adaptor instance.</param>
            public ScreenPageMenuHistoryControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, ScreenPageMenuHistory adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                // Display and Prepare forward to this owner without a null check, so it is
                // required here.
                PriroraAssert.Assert(adaptor != null);
                this.m_adaptor = adaptor;
            }

            /// <summary>
            /// Passes on minigraphics messages.
            /// </summary>
            /// <param name="e">Event specific data instance.</param>
            public override void Display(ValueEventArgs e)
            {
                // Every minigraphics message from a menu control is treated as a possible
                // breadcrumb change.
                this.m_adaptor.StoreCurrentMenuSelection(e);
            }

            /// <summary>
            /// Passes on prepare data messages.
            /// </summary>
            /// <param name="e">Event specific data instance.</param>
            public override void Prepare(PrepareEventArgs e)
            {
                this.m_adaptor.ControlPrepareDataChanged(e);
            }
        }

        /// <summary>
        /// Defines the <see cref="ScreenPageMenuHistoryTrace" />.
        /// </summary>
        internal static class ScreenPageMenuHistoryTrace
        {
            /// <summary>
            /// Stores a static severity trace source instance for use with the class methods.
            /// </summary>
            public static SeverityTraceSource Trace { get; } = new SeverityTraceSource(nameof(ScreenPageMenuHistory));
        }

        /// <summary>
        /// A class which to pass on and store minigraphic messages
        /// </summary>
        protected class ScreenPageMenuHistoryFunction : AssignerFunction
        {
            /// <summary>
            /// Stores the bridge instance.
            /// </summary>
            private readonly ScreenPageMenuHistory m_adapter;

            /// <summary>
            /// Stores the value which requests a reset of the menu selection.
            /// </summary>
            private readonly ScreenPageSoftkeyMenuSelection m_resetEnumValue;

            /// <summary>
            /// Initializes a new instance of the <see cref="ScreenPageMenuHistoryFunction" /> class.
            /// </summary>
            /// <param name="name">Specifies the <see cref="AssignableControl.Name" />.</param>
            /// <param name="regularity">Specifies the <see cref="AssignableControl.AssignerRegularity" />.</param>
            /// <param name="regular">Specifies the <see cref="AssignableControl.Regular" />.</param>
            /// <param name="index">Specifies the <see cref="AssignableControl.Index" />.</param>
            /// <param name="initialValue">The initial <see cref="ScreenPageSoftkeyMenuSelection" /> value.</param>
            /// <param name="resetValue">The reset <see cref="ScreenPageSoftkeyMenuSelection" /> value.</param>
            /// <param name="adapter">Reference to adapter instance.</param>
            public ScreenPageMenuHistoryFunction(
                string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                EnumValueEventArgs<ScreenPageSoftkeyMenuSelection> initialValue,
                ScreenPageSoftkeyMenuSelection resetValue,
                ScreenPageMenuHistory adapter)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsEnum, initialValue)
            {
                this.m_adapter = adapter;
                this.m_resetEnumValue = resetValue;
            }

            /// <summary>
            /// If the <see cref="ValueEventArgs" /> is of the correct type, resets or activates the requested menu selection.
            /// </summary>
            /// <param name="e">The <see cref="ValueEventArgs" /> instance containing the event data.</param>
            protected override void Input(ValueEventArgs e)
            {
                // Only enum values of ScreenPageSoftkeyMenuSelection can select a menu. Anything
                // else is logged and dropped.
                var enumEventArgs = e as EnumValueEventArgs<ScreenPageSoftkeyMenuSelection>;

                if (enumEventArgs == null)
                {
                    ScreenPageMenuHistoryTrace.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        $"ScreenPageMenuHistory.Function Input() called but ValueEventArgs ({e.GetType()}) isn't correct type");

                    // Returning here leaves the menu state untouched when the wrong type arrives.
                    return;
                }

                // if we receive the menu selection for the 'reset function' we reset the break crumb trail to its first state, otherwise we will engage the selection passed into the event args.
                if (enumEventArgs.EnumValue.Equals(this.m_resetEnumValue))
                {
                    // The reset value, None as passed by the owner, never reaches
                    // ActivateMenuSelection as a menu key.
                    this.m_adapter.ResetMenuSelection();
                }
                else
                {
                    // A request for the menu that is already current still re-sends its whole
                    // path.
                    this.m_adapter.ActivateMenuSelection(enumEventArgs.EnumValue);
                }
            }
        }

        #endregion
    }
}
