/*
 * Top-level view model for the meters screen: twelve non-master strips numbered 1 to 12, a master
 * strip numbered 0, and a screen-wide link-mode control. Load builds assigner controls in three
 * scopes, one for the strips, one for the master and one for the screen control, each with its own
 * prefix and regularity. MakeInitialAssignments registers a bank of twelve select-switch functions
 * with the GUI strip select-switch manager. It also pairs the master, global and screen control
 * groups with their function groups. Changes to the screen link mode assign or remove the
 * "PathLink" select switch, and pathLinkAssigned stops a repeat assignment.
 */
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace MetersDisplay
{
    /// <summary>
    /// View model holding the meter displays, the master meter display and their assigner setup.
    /// </summary>
    public class DeploymentDesignerOutlineAttribute : ContainerViewModel, IMakesInitialAssignments
    {

        public ReadOnlyObservableCollection<BitmapTableOutlineAttribute> MeterDisplays { get; }

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode { get; private set; }
        
        public BitmapTableOutlineAttribute MasterMeterDisplay { get; }

        readonly ReadOnlyObservableCollection<BitmapTableOutlineAttribute> meterDisplays;
        EnumAssignerControlViewModel<PathLinkMode> metersDisplayLinkMode;
        readonly BitmapTableOutlineAttribute masterMeterDisplay;
        /// <summary>
        /// True while "PathLink" is assigned through OnLinkModeChanged; it starts false.
        /// </summary>
        bool pathLinkAssigned;

        public DeploymentDesignerOutlineAttribute()
        {
            // Range(1, 12) yields the regular numbers 1 to 12, which leaves 0 for the master strip
            // on the next line.
            AddChildren(MeterDisplays = meterDisplays = Enumerable.Range(1, 12).Select(index => new BitmapTableOutlineAttribute(index, false)).BuildReadOnlyObservableCollection());
            AddChildren(MasterMeterDisplay = masterMeterDisplay = new BitmapTableOutlineAttribute(0, true));
            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

            // Link-mode changes are handled by OnLinkModeChanged, which assigns or removes the
            // PathLink switch.
            MetersDisplayLinkMode.ValueChanged += OnLinkModeChanged;
        }
        
        public override void Load()
        {
            // The base load runs before any assigner controls are built.
            base.Load();

            const int initialFunctionCode = 0;
            // All twelve strips load into this scope with prefix "MetersDisplay." and
            // IgnoreBankAny regularity; each strip sets its own Regular before building.
            using (var assignerScope = new AssignerScope()
            {
                NamePrefix = "MetersDisplay.",
                Regularity = AssignerRegularity.IgnoreBankAny,
            })
            {
                MeterDisplays.ForEach(cf => cf.LoadInScope(assignerScope));
            }

            // The master strip gets its own prefix and ExplicitBankIgnoreGroup regularity, and its
            // Regular of 0 comes from the strip itself.
            using (var assignerScope = new AssignerScope
            {
                NamePrefix = "MasterMeterDisplay.",
                Regularity = AssignerRegularity.ExplicitBankIgnoreGroup,
            })
                MasterMeterDisplay.LoadInScope(assignerScope);

            // The screen-wide link control has no name prefix and is built under a fixed Regular
            // of 0.
            using (var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.ExplicitBankIgnoreGroup,
                Regular = initialFunctionCode
            })
            {
                assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    [MetersDisplayLinkMode] = "MetersDisplayScreenControls.LinkMode"
                });
            }
        }


        public void MakeInitialAssignments()
        {

            // The bank-group assigner pairs the "MetersDisplayControls" and
            // "MetersDisplayFunctions" groups and is given "BlankMetersDisplayFunction" as its own
            // function group.
            GuiBankGroupAssigner guiMetersDisplayAssigner = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.IgnoreBankAny, 1, 12,
                                                                                     "MetersDisplayFunctions",
                                                                                     1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.BankGroupAny));

            var guiMetersDisplaySelectFunctions = new System.Collections.Generic.List<NetworkFunctionId>();

            // This builds one select-switch function per strip: index 0 gives regular 1 and index
            // 11 gives regular 12, matching the strip numbers set in the constructor.
            for (int channelNumZeroBased = 0; channelNumZeroBased < 12; ++channelNumZeroBased)
            {
                guiMetersDisplaySelectFunctions.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.IgnoreBankAny, 1 + channelNumZeroBased, 0, AssignerFunctionLocation.LocalGuiStripSwitch));
            }

            // The twelve functions and the assigner are registered together as bank 1.
            GuiStripSelectSwitchManager.Instance.AddBank(1, guiMetersDisplaySelectFunctions, guiMetersDisplayAssigner);

            // Master controls
            ControlGroupId masterMetersDisplayControlRegular = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.ExplicitBankIgnoreGroup);

            FunctionGroupId masterMetersDisplayFunctionRegular = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.ExplicitBankIgnoreGroup);
            
            // The master controls are paired one-to-one with the master functions through the
            // shared GroupManager.
            Singleton<GroupManager>.Instance.Assign(masterMetersDisplayControlRegular, masterMetersDisplayFunctionRegular);
            
            // Global controls
            ControlGroupId globalMetersDisplayPageRegular = new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.ExplicitBankIgnoreGroup);
            FunctionGroupId globalMetersDisplayFunctionRegular = new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.ExplicitBankIgnoreGroup);
            Singleton<GroupManager>.Instance.Assign(globalMetersDisplayPageRegular, globalMetersDisplayFunctionRegular);

            // Meters display screen
            ControlGroupId metersDisplaySmallControlRegular = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.ExplicitBankIgnoreGroup);
            // The function group uses ExplicitBankMetersDisplayScreen regularity, unlike the
            // ExplicitBankIgnoreGroup on the control group it is paired with.
            FunctionGroupId metersDisplaySmallFunctionRegular = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.ExplicitBankMetersDisplayScreen);
            Singleton<GroupManager>.Instance.Assign(metersDisplaySmallControlRegular, metersDisplaySmallFunctionRegular);
        }

        void OnLinkModeChanged(object sender, System.EventArgs e)
        {
            // Off always removes the switch and clears the flag, whatever the previous mode.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Off)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else
            {
                // The flag stops a second assignment when moving between two non-Off modes: Off to
                // a mode assigns, a further change does nothing, and a return to Off removes it.
                if (!pathLinkAssigned)
                {
                    GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.DynamicDispatchmentStack, AssignerFunctionLocation.LocalGuiPresentationSwitch, null, null);
                    pathLinkAssigned = true;
                }
            }
        }
    }
}
