/*
 * Builds the meters screen out of twelve numbered meter displays, one master display and a
 * screen-wide link mode control, and connects them to the assigner. The constructor creates the
 * children and subscribes to the link mode. Load then binds every child's controls under its own
 * scope. MakeInitialAssignments links control groups to function groups and registers the twelve
 * select switches as one bank. Changing the link mode assigns or releases the PathLink select
 * switch, and a flag stops it from being assigned twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class AddinDictionaryActivityQueue : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// Twelve non-master displays with regulars 1 to 12, the same range that
        /// MakeInitialAssignments uses.
        /// </summary>
        private readonly ReadOnlyObservableCollection<RegistryQueueActivityQueue> m_meterDisplays;
        private EnumAssignerControlViewModel<PathLinkMode> m_linkMode;
        private readonly RegistryQueueActivityQueue m_masterMeterDisplay;
        /// <summary>
        /// True while OnLinkModeChanged holds the PathLink assignment, so moving from one linked
        /// mode to another does not assign it again.
        /// </summary>
        private bool m_pathLinkAssigned;

        public AddinDictionaryActivityQueue()
        {
            // Range(1, 12) yields 1 to 12, so the first display gets regular 1 and the last gets
            // regular 12; the master below takes regular 0.
            AddChildren(m_meterDisplays = Enumerable.Range(1, 12).Select(regular => new RegistryQueueActivityQueue(regular, false)).BuildReadOnlyObservableCollection());
            AddChildren(new ViewModel[]
            {
                m_masterMeterDisplay = new RegistryQueueActivityQueue(0, true)
            });
            AddChildren(new ViewModel[]
            {
                MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>()
            });

            MetersDisplayLinkMode.ValueChanged += OnLinkModeChanged;
        }

        public ReadOnlyObservableCollection<RegistryQueueActivityQueue> MeterDisplays
        {
            get
            {
                return m_meterDisplays;
            }
        }

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode
        {
            get
            {
                return m_linkMode;
            }

            private set
            {
                m_linkMode = value;
            }
        }

        public RegistryQueueActivityQueue MasterMeterDisplay
        {
            get
            {
                return m_masterMeterDisplay;
            }
        }

        public override void Load()
        {
            base.Load();

            // All twelve displays share this one dynamic scope, and each LoadInScope call sets its
            // own regular on it before building its controls.
            using (AssignerScope assignerScope = new AssignerScope
            {
                NamePrefix = "MetersDisplay.",
                Regularity = AssignerRegularity.Dynamic
            })
            {
                MeterDisplays.ForEach(meterDisplay =>
                {
                    meterDisplay.LoadInScope(assignerScope);
                });
            }

            using (AssignerScope assignerScope = new AssignerScope
            {
                NamePrefix = "MasterMeterDisplay.",
                Regularity = AssignerRegularity.Regular
            })
            {
                MasterMeterDisplay.LoadInScope(assignerScope);
            }

            // This scope has no name prefix, so the link mode binds under the name given below, at
            // regular 0.
            using (AssignerScope assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.Regular,
                Regular = 0
            })
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode" }
                });
            }
        }

        public void MakeInitialAssignments()
        {
            // Regulars 1 to 12 cover the twelve meter displays.
            GuiBankGroupAssigner bankGroupAssigner = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Dynamic, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Virtual, 0, 0));

            List<NetworkFunctionId> networkFunctionIdList = new List<NetworkFunctionId>();

            // i runs from 0 to 11 and gives select switch functions with regulars 1 to 12, one per
            // display; for example, i = 0 gives regular 1.
            for (int i = 0; i < 12; i++)
            {
                networkFunctionIdList.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Dynamic, 1 + i, 0, AssignerFunctionLocation.MultiTouch));
            }

            GuiStripSelectSwitchManager.Instance.AddBank(1, networkFunctionIdList, bankGroupAssigner);

            ControlGroupId clientControlGroupId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Regular, 0, 0);
            FunctionGroupId functionGroupId = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Regular, 0, 0);
            // Pairs the master display's control group with its function group, both at regular 0,
            // which is also the master's regular.
            Singleton<GroupManager>.Instance.Assign(clientControlGroupId, functionGroupId);

            Singleton<GroupManager>.Instance.Assign(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Regular, 0, 0), new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Regular, 0, 0));

            ControlGroupId clientControlGroupId2 = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Regular, 0, 0);
            // Unlike the other groups, the screen functions use touch-region dynamic regularity,
            // while the controls stay regular.
            FunctionGroupId functionGroupId2 = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.DynamicTouchRegion, 0, 0);
            Singleton<GroupManager>.Instance.Assign(clientControlGroupId2, functionGroupId2);
        }

        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            // Independent releases PathLink and clears the flag, so a later linked value assigns
            // it again.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Independent)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                m_pathLinkAssigned = false;
                return;
            }

            // Every other mode assigns only once. For example, going from Independent to one
            // linked mode and then to another assigns on the first change and skips the second.
            if (!m_pathLinkAssigned)
            {
                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.ExclusiveRegular, AssignerFunctionLocation.Regular);
                m_pathLinkAssigned = true;
            }
        }
    }
}
