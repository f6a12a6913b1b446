/*
 * Holds the state behind the screen page menu: one LED switch assigner per menu button, and enum
 * assigners for the root item and several setup tabs, all registered as children. The constructor
 * creates them and wires their change events. Load then binds each one to a named per-console
 * assigner control, and binds the power press-hold button separately at a fixed index. A
 * navigation button cycles through two pages, Setup and Tools, and presses the matching switch.
 * LED changes on those two switches keep the page index and button label in step. The tab index
 * properties forward to their assigners and raise change notices when those assigners report a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.ScreenPage
{
    public class ScreenPageMenuViewModel : ContainerViewModel
    {
        private const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        /// <summary>
        /// Values run from 0 with no gaps, so an int page index can be cast to and from this enum,
        /// and the count of values serves as the modulus when cycling pages.
        /// </summary>
        private enum NavigationPage
        {
            Setup = 0,
            Tools = 1,
        }

        /// <summary>
        /// Each switch is created in the constructor and bound in Load to the assigner control
        /// named by the string paired with it there.
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectChannelView { get; }
        public LedSwitchAssignerControlViewModel SelectAutomation { get; }
        public LedSwitchAssignerControlViewModel SelectOverview { get; }
        public LedSwitchAssignerControlViewModel SelectEffects { get; }
        public LedSwitchAssignerControlViewModel SelectMatrix { get; }
        public LedSwitchAssignerControlViewModel SelectScreenQuery { get; }
        public LedSwitchAssignerControlViewModel SelectSignalSwitcher { get; }
        public LedSwitchAssignerControlViewModel SelectEventManager { get; }
        public LedSwitchAssignerControlViewModel SelectSetup { get; }
        public LedSwitchAssignerControlViewModel SelectTalkbackGroups { get; }
        public LedSwitchAssignerControlViewModel SelectSetupOptions { get; }
        public LedSwitchAssignerControlViewModel SelectSetupConsoleConfig { get; }
        public LedSwitchAssignerControlViewModel SelectSetupIO { get; }
        public LedSwitchAssignerControlViewModel SelectSetupMelleNor { get; }
        public LedSwitchAssignerControlViewModel SelectSetupShowfiles { get; }
        public LedSwitchAssignerControlViewModel SelectSetupFileManager { get; }
        public LedSwitchAssignerControlViewModel SelectSetupLayerManager { get; }
        public LedSwitchAssignerControlViewModel SelectSetupSystemPower { get; }
        /// <summary>
        /// Bound in Load in its own scope, not with the per-console set, and only included in the
        /// per-console children list through AddChildren.
        /// </summary>
        public LedSwitchAssignerControlViewModel SystemPowerButtonPressHoldButton { get; }

        public LedSwitchAssignerControlViewModel SelectTools { get; }

        /// <summary>
        /// SwitchToChannelView changes the root item by requesting a value on this assigner.
        /// </summary>
        public EnumAssignerControlViewModel<ScreenPageMenuRootItem> SelectedRootItem { get; }

        public EnumValueAssignerControlViewModel SelectedSetupOption { get; }

        /// <summary>
        /// Backs SelectedSetupRoutingIndex; its CurrentValueChanged event raises that property's
        /// change notice.
        /// </summary>
        private readonly EnumValueAssignerControlViewModel m_selectedSetupFileManagerTab;

        public ICommand SelectNextNavigationPageCmd { get; }

        /// <summary>
        /// Counts the enum values on every read; with Setup and Tools this is 2.
        /// </summary>
        public int NumNavigationPages
        {
            get { return Enum.GetValues(typeof(NavigationPage)).Length; }
        }

        /// <summary>
        /// Chosen once when the type initialises: the longer label when running on a console or
        /// pretending to be on one, otherwise the short label.
        /// </summary>
        private static readonly string s_systemPowerButtonContentString =
            ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? "System / Power" : "System";

        public static string SystemPowerButtonContentString
        {
            get { return s_systemPowerButtonContentString; }
        }

        /// <summary>
        /// Upper-case form of the same label, for example "System" becomes "SYSTEM".
        /// </summary>
        public static string SystemPowerButtonHeldContentString
        {
            get { return s_systemPowerButtonContentString.ToUpper(); }
        }

        private int m_currentNavigationPage;

        /// <summary>
        /// Raises a change notice only when the value actually differs, so setting the same page
        /// again causes no UI update.
        /// </summary>
        public int CurrentNavigationPage
        {
            get { return m_currentNavigationPage; }
            set
            {
                if (m_currentNavigationPage != value)
                {
                    m_currentNavigationPage = value;
                    OnPropertyChanged(nameof(CurrentNavigationPage));
                }
            }
        }

        private string m_navigationButtonLabel;

        /// <summary>
        /// Uses the same change check as CurrentNavigationPage; the label holds the enum name of
        /// the current page.
        /// </summary>
        public string NavigationButtonLabel
        {
            get { return m_navigationButtonLabel; }
            set
            {
                if (m_navigationButtonLabel != value)
                {
                    m_navigationButtonLabel = value;
                    OnPropertyChanged(nameof(NavigationButtonLabel));
                }
            }
        }

        /// <summary>
        /// Backs SelectedSetupSystemPowerIndex and is bound in Load as the system power tab
        /// control.
        /// </summary>
        private readonly EnumValueAssignerControlViewModel m_selectedSetupSystemPowerTab;

        /// <summary>
        /// Gets or sets the current tab on the front panel.
        /// </summary>
        public int SelectedSetupRoutingIndex
        {
            // The setter only passes the value on as a request; this property's change notice is
            // raised from the CurrentValueChanged handler, not here.
            get { return m_selectedSetupFileManagerTab.CurrentValue; }
            set { m_selectedSetupFileManagerTab.RequestSetValue(value); }
        }

        public int SelectedSetupSystemPowerIndex
        {
            // Works like SelectedSetupRoutingIndex, but for the system power tab assigner and its
            // own change handler.
            get { return m_selectedSetupSystemPowerTab.CurrentValue; }
            set { m_selectedSetupSystemPowerTab.RequestSetValue(value); }
        }

        public ScreenPageMenuViewModel()
        {
            // Starts on Setup, matching the default 0 of m_currentNavigationPage. The label is
            // written to the field directly, so no change notice fires during construction.
            NavigationPage initialNavigationPage = NavigationPage.Setup;
            m_navigationButtonLabel = initialNavigationPage.ToString();

            // Each assignment expression yields the new instance, so every property is set and
            // registered as a child in one step.
            AddChildren(
                SelectChannelView = new LedSwitchAssignerControlViewModel(),
                SelectAutomation = new LedSwitchAssignerControlViewModel(),
                SelectOverview = new LedSwitchAssignerControlViewModel(),
                SelectEffects = new LedSwitchAssignerControlViewModel(),
                SelectMatrix = new LedSwitchAssignerControlViewModel(),
                SelectScreenQuery = new LedSwitchAssignerControlViewModel(),
                SelectSignalSwitcher = new LedSwitchAssignerControlViewModel(),
                SelectEventManager = new LedSwitchAssignerControlViewModel(),
                SelectSetup = new LedSwitchAssignerControlViewModel(),
                SelectTalkbackGroups = new LedSwitchAssignerControlViewModel(),
                SelectSetupOptions = new LedSwitchAssignerControlViewModel(),
                SelectSetupConsoleConfig = new LedSwitchAssignerControlViewModel(),
                SelectSetupIO = new LedSwitchAssignerControlViewModel(),
                SelectSetupMelleNor = new LedSwitchAssignerControlViewModel(),
                SelectSetupShowfiles = new LedSwitchAssignerControlViewModel(),
                SelectSetupFileManager = new LedSwitchAssignerControlViewModel(),
                SelectSetupLayerManager = new LedSwitchAssignerControlViewModel(),
                SelectSetupSystemPower = new LedSwitchAssignerControlViewModel(),
                SelectedRootItem = new EnumAssignerControlViewModel<ScreenPageMenuRootItem>(),
                SelectedSetupOption = new EnumValueAssignerControlViewModel(),
                SystemPowerButtonPressHoldButton = new LedSwitchAssignerControlViewModel(),
                m_selectedSetupFileManagerTab = new EnumValueAssignerControlViewModel(),

                SelectTools = new LedSwitchAssignerControlViewModel(),
                m_selectedSetupSystemPowerTab = new EnumValueAssignerControlViewModel()
            );
            // Subscriptions come after creation because the handlers need the instances; LED
            // changes on SelectSetup and SelectTools drive the navigation page.
            m_selectedSetupFileManagerTab.CurrentValueChanged += SelectedSetupFileManagerTab_CurrentValueChanged;
            m_selectedSetupSystemPowerTab.CurrentValueChanged += SelectedSetupSystemPowerTab_CurrentValueChanged;
            SelectSetup.BoolLedStateChanged += SelectSetup_BoolLedStateChanged;
            SelectTools.BoolLedStateChanged += SelectTools_BoolLedStateChanged;

            // The command ignores its parameter and advances to the next navigation page.
            SelectNextNavigationPageCmd = new SimpleCommand { ExecuteDelegate = SelectNextNavigationPage };
        }

        public override void Load()
        {
            base.Load();

            const AssignerRegularity regularity = AssignerRegularity.PerConsole;

            // Builds every per-console control in one call, mapping each view model to the name of
            // its assigner control. SelectedRootItem, the setup option and both tab assigners use
            // names that differ from their property names.
            Extensions.BuildAssignerControls
                (
                    new AssignerScope() { Regularity = regularity, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) },
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { SelectChannelView, "SelectChannelView" },
                        { SelectAutomation, "SelectAutomation" },
                        { SelectOverview, "SelectOverview" },
                        { SelectEffects, "SelectEffects" },
                        { SelectMatrix, "SelectMatrix" },
                        { SelectScreenQuery, "SelectScreenQuery" },
                        { SelectSignalSwitcher, "SelectSignalSwitcher" },
                        { SelectEventManager, "SelectEventManager" },
                        { SelectSetup, "SelectSetup" },
                        { SelectTalkbackGroups, "SelectTalkbackGroups" },
                        { SelectSetupOptions, "SelectSetupOptions" },
                        { SelectSetupConsoleConfig, "SelectSetupConsoleConfig" },
                        { SelectSetupIO, "SelectSetupIO" },
                        { SelectSetupMelleNor, "SelectSetupMelleNor" },
                        { SelectSetupShowfiles, "SelectSetupShowfiles" },
                        { SelectSetupFileManager, "SelectSetupFileManager" },
                        { SelectSetupLayerManager, "SelectSetupLayerManager" },
                        { SelectSetupSystemPower, "SelectSetupSystemPower" },
                        { SelectedRootItem, "SelectScreenPageMenuRootItem" },
                        { SelectedSetupOption, "ScreenPageSetupOptionsItemCtrl" },
                        { m_selectedSetupFileManagerTab, "ScreenPageSetupFileManagerItemCtrl" },

                        { SelectTools, "SelectTools" },
                        { m_selectedSetupSystemPowerTab, "ScreenPageSetupSystemPowerItemCtrl" },
                    }
                );

            // The press-hold button uses a scope with regularity NotSet, Regular 1 and Index 0,
            // rather than the per-console scope above.
            Extensions.BuildAssignerControls
                (
                    new AssignerScope() { Regularity = AssignerRegularity.NotSet, Regular = 1, Index = 0 },
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { SystemPowerButtonPressHoldButton, "SystemPowerButtonPressHoldButton" },
                    }
                );
        }

        public void SwitchToChannelView()
        {
            // Only requests the change through the root item assigner; nothing here updates local
            // state directly.
            SelectedRootItem.RequestSetValue(ScreenPageMenuRootItem.ChannelView);
        }

        /// <summary>
        /// Notifies the UI that the file manager's selected tab has changed.
        /// </summary>
        private void SelectedSetupFileManagerTab_CurrentValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SelectedSetupRoutingIndex));
        }

        private void SelectedSetupSystemPowerTab_CurrentValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SelectedSetupSystemPowerIndex));
        }

        /// <summary>
        /// Switches the current page of the navigator controlled by the navigation button
        /// </summary>
        private void SelectNextNavigationPage(object o)
        {
            // Wraps around: from page 0 (Setup) the next is 1 (Tools); from page 1, (1 + 1) % 2
            // gives 0, back to Setup.
            CurrentNavigationPage = (CurrentNavigationPage + 1) % NumNavigationPages;

            // Pressing the matching switch can fire its BoolLedStateChanged handler, which sets
            // the same page and label again; both setters skip unchanged values, so no extra
            // notices follow.
            switch (CurrentNavigationPage)
            {
                case (int)NavigationPage.Setup: SelectSetup.SendPress(); break;
                case (int)NavigationPage.Tools: SelectTools.SendPress(); break;
            }

            // Enum.GetName turns the index back into "Setup" or "Tools" for the button label.
            NavigationButtonLabel = Enum.GetName(typeof(NavigationPage), CurrentNavigationPage);
        }

        private void SelectSetup_BoolLedStateChanged(object sender, EventArgs e)
        {
            var obj = sender as LedSwitchAssignerControlViewModel;
            // Only a change to lit updates the page. An LED turning off leaves the page and label
            // as they are, so the navigator stays on the last page shown.
            if (obj != null && obj.BoolLedState)
            {
                // User just navigated to the Setup->System page
                CurrentNavigationPage = (int)NavigationPage.Setup;
                NavigationButtonLabel = Enum.GetName(typeof(NavigationPage), CurrentNavigationPage);
            }
        }
        private void SelectTools_BoolLedStateChanged(object sender, EventArgs e)
        {
            var obj = sender as LedSwitchAssignerControlViewModel;
            // Mirrors the Setup handler for the Tools page, setting page index 1 and its label
            // when this LED comes on.
            if (obj != null && obj.BoolLedState)
            {
                // User just navigated to the System Tools page
                CurrentNavigationPage = (int)NavigationPage.Tools;
                NavigationButtonLabel = Enum.GetName(typeof(NavigationPage), CurrentNavigationPage);
            }
        }
    }
}
