/*
 * Holds the view models behind the screen page menu's controls and hands them to named assigner
 * controls. The constructor creates 18 LED switch controls, an enum control for the root entry and
 * an enum value control for the setup option, and registers all 20 as children. Load then builds
 * 18 of them under a per-console scope, and the two press-and-hold buttons under a separate scope
 * with fixed Regular and Index values. SwitchToChannelView lets callers ask the root control to
 * move to ChannelView.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Every control property has a private setter, and the constructor is the only place that
    /// assigns them, so the instances never change after construction.
    /// </summary>
    public class ScreenPageMenuViewModel : ContainerViewModel
    {
        private const AssignerRegularity DefaultRegularity = AssignerRegularity.PerConsole;

        /// <summary>
        /// Switches for the six root pages other than Setup. Their key strings in Load match the
        /// property names.
        /// </summary>
        private LedSwitchAssignerControlViewModel selectChannelView;
        public LedSwitchAssignerControlViewModel SelectChannelView { get { return selectChannelView; } private set { selectChannelView = value; } }

        private LedSwitchAssignerControlViewModel selectAutomation;
        public LedSwitchAssignerControlViewModel SelectAutomation { get { return selectAutomation; } private set { selectAutomation = value; } }

        private LedSwitchAssignerControlViewModel selectOverview;
        public LedSwitchAssignerControlViewModel SelectOverview { get { return selectOverview; } private set { selectOverview = value; } }

        private LedSwitchAssignerControlViewModel selectEffects;
        public LedSwitchAssignerControlViewModel SelectEffects { get { return selectEffects; } private set { selectEffects = value; } }

        private LedSwitchAssignerControlViewModel selectMatrix;
        public LedSwitchAssignerControlViewModel SelectMatrix { get { return selectMatrix; } private set { selectMatrix = value; } }

        private LedSwitchAssignerControlViewModel selectScreenQuery;
        public LedSwitchAssignerControlViewModel SelectScreenQuery { get { return selectScreenQuery; } private set { selectScreenQuery = value; } }

        /// <summary>
        /// Switch for the Setup root entry. The sub-page switches that follow cover all nine
        /// ScreenPageMenuSetupItem values, with Options mapped to SelectSetupOptions.
        /// </summary>
        private LedSwitchAssignerControlViewModel selectSetup;
        public LedSwitchAssignerControlViewModel SelectSetup { get { return selectSetup; } private set { selectSetup = value; } }

        private LedSwitchAssignerControlViewModel selectSetupOptions;
        public LedSwitchAssignerControlViewModel SelectSetupOptions { get { return selectSetupOptions; } private set { selectSetupOptions = value; } }

        private LedSwitchAssignerControlViewModel selectSetupConsoleConfig;
        public LedSwitchAssignerControlViewModel SelectSetupConsoleConfig { get { return selectSetupConsoleConfig; } private set { selectSetupConsoleConfig = value; } }

        private LedSwitchAssignerControlViewModel selectSetupIO;
        public LedSwitchAssignerControlViewModel SelectSetupIO { get { return selectSetupIO; } private set { selectSetupIO = value; } }

        private LedSwitchAssignerControlViewModel selectSetupMelleNor;
        public LedSwitchAssignerControlViewModel SelectSetupMelleNor { get { return selectSetupMelleNor; } private set { selectSetupMelleNor = value; } }

        private LedSwitchAssignerControlViewModel selectSetupShowfiles;
        public LedSwitchAssignerControlViewModel SelectSetupShowfiles { get { return selectSetupShowfiles; } private set { selectSetupShowfiles = value; } }

        private LedSwitchAssignerControlViewModel selectSetupPresets;
        public LedSwitchAssignerControlViewModel SelectSetupPresets { get { return selectSetupPresets; } private set { selectSetupPresets = value; } }

        private LedSwitchAssignerControlViewModel selectSetupLayerManager;
        public LedSwitchAssignerControlViewModel SelectSetupLayerManager { get { return selectSetupLayerManager; } private set { selectSetupLayerManager = value; } }

        /// <summary>
        /// System and Power each have a selection switch here and a separate press-and-hold button
        /// below, which Load builds under a different scope.
        /// </summary>
        private LedSwitchAssignerControlViewModel selectSetupSystem;
        public LedSwitchAssignerControlViewModel SelectSetupSystem { get { return selectSetupSystem; } private set { selectSetupSystem = value; } }

        private LedSwitchAssignerControlViewModel selectSetupPower;
        public LedSwitchAssignerControlViewModel SelectSetupPower { get { return selectSetupPower; } private set { selectSetupPower = value; } }

        /// <summary>
        /// The two press-and-hold buttons are the only controls built under the NotSet scope in
        /// Load.
        /// </summary>
        private LedSwitchAssignerControlViewModel systemButtonPressHoldButton;
        public LedSwitchAssignerControlViewModel SystemButtonPressHoldButton { get { return systemButtonPressHoldButton; } private set { systemButtonPressHoldButton = value; } }

        private LedSwitchAssignerControlViewModel powerButtonPressHoldButton;
        public LedSwitchAssignerControlViewModel PowerButtonPressHoldButton { get { return powerButtonPressHoldButton; } private set { powerButtonPressHoldButton = value; } }

        /// <summary>
        /// Enum control over the root entries. Load binds it as SelectScreenPageMenuRootItem, not
        /// under its property name, and SwitchToChannelView goes through it.
        /// </summary>
        private EnumAssignerControlViewModel<ScreenPageMenuRootItem> selectedRootItem;
        public EnumAssignerControlViewModel<ScreenPageMenuRootItem> SelectedRootItem { get { return selectedRootItem; } private set { selectedRootItem = value; } }

        /// <summary>
        /// Load binds it as ScreenPageSetupOptionsItemCtrl. Unlike SelectedRootItem, it has no enum
        /// type parameter.
        /// </summary>
        private EnumValueAssignerControlViewModel selectedSetupOption;
        public EnumValueAssignerControlViewModel SelectedSetupOption { get { return selectedSetupOption; } private set { selectedSetupOption = value; } }

        /// <summary>
        /// Creates every control at once so Load can use them as dictionary keys. A null key would
        /// make the Dictionary initializer throw ArgumentNullException.
        /// </summary>
        public ScreenPageMenuViewModel()
        {
            // Each assignment expression yields the instance just stored, so the object held by
            // each property is the same one registered as a child. The two press-and-hold buttons
            // come after the enum controls.
            AddChildren(
                        SelectChannelView = new LedSwitchAssignerControlViewModel(),
                        SelectAutomation = new LedSwitchAssignerControlViewModel(),
                        SelectOverview = new LedSwitchAssignerControlViewModel(),
                        SelectEffects = new LedSwitchAssignerControlViewModel(),
                        SelectMatrix = new LedSwitchAssignerControlViewModel(),
                        SelectScreenQuery = new LedSwitchAssignerControlViewModel(),
                        SelectSetup = new LedSwitchAssignerControlViewModel(),
                        SelectSetupOptions = new LedSwitchAssignerControlViewModel(),
                        SelectSetupConsoleConfig = new LedSwitchAssignerControlViewModel(),
                        SelectSetupIO = new LedSwitchAssignerControlViewModel(),
                        SelectSetupMelleNor = new LedSwitchAssignerControlViewModel(),
                        SelectSetupShowfiles = new LedSwitchAssignerControlViewModel(),
                        SelectSetupPresets = new LedSwitchAssignerControlViewModel(),
                        SelectSetupLayerManager = new LedSwitchAssignerControlViewModel(),
                        SelectSetupSystem = new LedSwitchAssignerControlViewModel(),
                        SelectSetupPower = new LedSwitchAssignerControlViewModel(),
                        SelectedRootItem = new EnumAssignerControlViewModel<ScreenPageMenuRootItem>(),
                        SelectedSetupOption = new EnumValueAssignerControlViewModel(),
                        SystemButtonPressHoldButton = new LedSwitchAssignerControlViewModel(),
                        PowerButtonPressHoldButton = new LedSwitchAssignerControlViewModel()
                       );
        }
        /// <summary>
        /// Builds the controls in two batches that differ only in AssignerScope.
        /// BuildAssignerControls receives the key strings, not the property names, so renaming a
        /// property changes nothing there, but editing a string does.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // First batch: PerConsole regularity, with Regular taken from
            // AssignerRegularityHelper.Min for PerConsole, covering 18 controls. The keys must
            // stay distinct, since a repeated key makes the initializer throw ArgumentException.
            Extensions.BuildAssignerControls(
                                             new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) },
                                             new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                                                 {
                                                     { SelectChannelView, "SelectChannelView" },
                                                     { SelectAutomation, "SelectAutomation" },
                                                     { SelectOverview, "SelectOverview" },
                                                     { SelectEffects, "SelectEffects" },
                                                     { SelectMatrix, "SelectMatrix" },
                                                     { SelectScreenQuery, "SelectScreenQuery" },
                                                     { SelectSetup, "SelectSetup" },
                                                     { SelectSetupOptions, "SelectSetupOptions" },
                                                     { SelectSetupConsoleConfig, "SelectSetupConsoleConfig" },
                                                     { SelectSetupIO, "SelectSetupIO" },
                                                     { SelectSetupMelleNor, "SelectSetupMelleNor" },
                                                     { SelectSetupShowfiles, "SelectSetupShowfiles" },
                                                     { SelectSetupPresets, "SelectSetupPresets" },
                                                     { SelectSetupLayerManager, "SelectSetupLayerManager" },
                                                     { SelectSetupSystem, "SelectSetupSystem" },
                                                     { SelectSetupPower, "SelectSetupPower" },
                                                     { SelectedRootItem, "SelectScreenPageMenuRootItem" },
                                                     { SelectedSetupOption, "ScreenPageSetupOptionsItemCtrl" }
                                                 }
                                            );

            // Second batch: only the two press-and-hold buttons, with regularity NotSet, Regular
            // fixed at 1 and Index at 0 rather than a per-console value.
            Extensions.BuildAssignerControls(
                                             new AssignerScope { Regularity = AssignerRegularity.NotSet, Regular = 1, Index = 0 },
                                             new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                                                 {
                                                     { SystemButtonPressHoldButton, "SystemButtonPressHoldButton" },
                                                     { PowerButtonPressHoldButton, "PowerButtonPressHoldButton" }
                                                 }
                                            );
        }
        /// <summary>
        /// Asks the root enum control for ChannelView through RequestSetValue instead of assigning
        /// the value; whether the value then changes rests with that control.
        /// </summary>
        public void SwitchToChannelView()
        {
            SelectedRootItem.RequestSetValue(ScreenPageMenuRootItem.ChannelView);
        }
    }
}
