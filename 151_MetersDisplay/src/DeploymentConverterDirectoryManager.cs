/*
 * Builds a container of twelve regular meter panels numbered 1 to 12, one master panel numbered 0
 * and a link-mode selector, and wires them into the assigner. Load binds each panel's controls
 * under a "MetersDisplay." or "MasterMeterDisplay." scope and binds the link-mode selector without
 * a prefix. MakeInitialAssignments registers a twelve-function select-switch bank and pairs the
 * master, global and screen control groups with their function groups. A change of link mode
 * assigns or deassigns the "PathLink" select switch, and a flag records whether it is currently
 * assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;


namespace MetersDisplay
{
    public class DeploymentConverterDirectoryManager : ContainerViewModel, IMakesInitialAssignments
    {
        private readonly ReadOnlyObservableCollection<DriveDirectoryManager> m_meterDisplays;
        private EnumAssignerControlViewModel<PathLinkMode> m_metersDisplayLinkMode;
        private readonly DriveDirectoryManager m_masterMeterDisplay;
        /// <summary>
        /// Set only in OnMetersDisplayLinkModeChanged; it stops repeated non-Off link modes from
        /// assigning "PathLink" a second time.
        /// </summary>
        private bool m_pathLinkAssigned;

        public DeploymentConverterDirectoryManager()
        {
            // Each number from 1 to 12 becomes that panel's Regular index when it loads. The
            // master uses 0 and is flagged true, which makes it expand locally instead of sending
            // a press (see DriveDirectoryManager.ToggleExpanded).
            AddChildren(m_meterDisplays = Enumerable.Range(1, 12).Select(number => new DriveDirectoryManager(number, false)).BuildReadOnlyObservableCollection());
            AddChildren(m_masterMeterDisplay = new DriveDirectoryManager(0, true));
            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

            // Subscribed after the selector exists; the handler reads MetersDisplayLinkMode.Value,
            // so it relies on this property being set first.
            MetersDisplayLinkMode.ValueChanged += OnMetersDisplayLinkModeChanged;
        }

        public ReadOnlyObservableCollection<DriveDirectoryManager> MeterDisplays
        {
            get { return m_meterDisplays; }
        }

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode
        {
            get { return m_metersDisplayLinkMode; }
            private set { m_metersDisplayLinkMode = value; }
        }

        public DriveDirectoryManager MasterMeterDisplay
        {
            get { return m_masterMeterDisplay; }
        }

        public override void Load()
        {
            base.Load();

            using (var scope = new AssignerScope {NamePrefix = "MetersDisplay.", Regularity = AssignerRegularity.Regular})
            {
                // One scope instance is passed to all twelve panels in turn, and each overwrites
                // its Regular with the panel's own number before building its controls.
                MeterDisplays.ForEach(meterDisplay => meterDisplay.LoadInScope(scope));
            }

            using (var scopeMaster = new AssignerScope { NamePrefix = "MasterMeterDisplay.", Regularity = AssignerRegularity.Extended })
            {
                MasterMeterDisplay.LoadInScope(scopeMaster);
            }
            
            // There is no NamePrefix and Regular is fixed at 0, so the link-mode selector is bound
            // only by the name given in the dictionary below.
            using (var mastScope = new AssignerScope { Regularity = AssignerRegularity.Extended, Regular = 0 })
            {
                mastScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {MetersDisplayLinkMode,"MetersDisplayScreenControls.LinkMode"},

                });
            }
        }

        public void MakeInitialAssignments()
        {
            // Blank function group at ExtendedBank 0,0, passed to the bank group assigner on the
            // next line.
            var blankfunction = new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.ExtendedBank, 0, 0);
            var gui = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Regular, 1, 12, "MetersDisplayFunctions", 1, blankfunction) as BankGroupAssigner;
            var idFuncs = new List<NetworkFunctionId>();
            
            // set up select switch banks
            for (int i = 0; i < 12; i++)
            {
                // i + 1 numbers the SelectSwitch functions 1 to 12, the same numbers the twelve
                // panels use as Regular. For example, i = 0 gives function 1 for panel 1. All
                // twelve go into bank 1 on the next call.
                idFuncs.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Regular, i + 1, 0, AssignerFunctionLocation.Local));
            }

            GuiStripSelectSwitchManager.Instance.AddBank(1, idFuncs, gui);


			var bnkGrpId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Extended, 0, 0);
            var FunGrpid = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Extended, 0, 0);

            // The master's control group and function group both sit at Extended 0,0 and are
            // paired directly.
            Singleton<PRIRORA.AssignerGroups.GroupManager>.Instance.Assign(bnkGrpId, FunGrpid);

            Singleton<PRIRORA.AssignerGroups.GroupManager>.Instance.Assign(
                new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Extended,
                    0, 0),
                new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Extended,
                    0, 0));

            var screenControlGroupId = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Extended, 0, 0);
            // The screen function group uses Joystick regularity, while its control group is
            // Extended.
            var screenFunctionGroupId = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Joystick, 0, 0);
            Singleton<PRIRORA.AssignerGroups.GroupManager>.Instance.Assign(screenControlGroupId, screenFunctionGroupId);
        }

        private void OnMetersDisplayLinkModeChanged(object sender, System.EventArgs e)
        {

            // Off always deassigns and clears the flag, even when nothing was assigned. Any other
            // value assigns only if the flag is false, so switching between two non-Off modes
            // leaves the existing assignment in place.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Off)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                m_pathLinkAssigned = false;
            }

            else if (!m_pathLinkAssigned)
            {
                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.HoldSelector, AssignerFunctionLocation.AdditionalSystemFunc2);
                m_pathLinkAssigned = true;
            }
        }
    }
}
