/*
 * Creates twelve non-master meter displays with indices 1 to 12, a master display with index 0,
 * and a link-mode control. Load binds them through three assigner scopes: per-console names
 * prefixed "MetersDisplay.", per-master names prefixed "MasterMeterDisplay.", and the link-mode
 * control at regular 0. MakeInitialAssignments registers a select-switch bank for the twelve
 * displays and assigns the master, global and screen control groups to their function groups.
 * Link-mode changes assign or remove the "PathLink" select switch, and previousPath records
 * whether that switch is currently assigned.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using System.Collections.Generic;

namespace MetersDisplay
{
    /// <summary>
    /// Represents all of the meter displays and their link control
    /// </summary>
    public class ConfigScopeSymbolSite: ContainerViewModel, IMakesInitialAssignments
	{
		/// <summary>
		/// ctor
		/// </summary>
        public ConfigScopeSymbolSite()
        {
            // Enumerable.Range(1, MaxDisplays) yields 1 to 12, so the non-master displays start at
            // index 1 and index 0 is left to the master display created next.
            AddChildren(m_meterDisplays = Enumerable.Range(1, MaxDisplays).Select(index => new MeterDisplayViewModel(index, false)).BuildReadOnlyObservableCollection());

            AddChildren(m_masterMeterDisplay = new MeterDisplayViewModel(0, true));
			AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
            // Subscribing here means every later link-mode value change runs OnLinkModeChanged.
            MetersDisplayLinkMode.ValueChanged += OnLinkModeChanged;
        }

		/// <summary>
		/// Gets the meter display view models.
		/// </summary>
        public ReadOnlyObservableCollection<MeterDisplayViewModel> MeterDisplays { get { return m_meterDisplays; } }
		
		/// <summary>
		/// Gets the link mode control model.
		/// </summary>
        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode { get { return m_metersDisplayLinkMode; } private set { m_metersDisplayLinkMode = value; } }
		
		/// <summary>
		/// Gets the view model for the master controls
		/// </summary>
		public MeterDisplayViewModel MasterMeterDisplay { get { return m_masterMeterDisplay; } }

        /// <summary>
        /// Load method
        /// </summary>
		public override void Load()
		{
			// Base loading runs first, before any child controls are bound by name.
			base.Load();

            using (AssignerScope assignerScope = new AssignerScope())
			{
                assignerScope.NamePrefix = "MetersDisplay.";
                assignerScope.Regularity = AssignerRegularity.PerConsole;
                // All twelve non-master displays are loaded through this one per-console scope.
                MeterDisplays.ForEach(meterDisplay => meterDisplay.LoadInScope(assignerScope));
            }

            using (AssignerScope assignerScope = new AssignerScope()
            {
                NamePrefix = "MasterMeterDisplay.",
                Regularity = AssignerRegularity.PerMaster
            })
            {
                MasterMeterDisplay.LoadInScope(assignerScope);
            }

            // Unlike the two scopes above, this one sets no NamePrefix and fixes Regular at 0 for
            // the single link-mode control.
            using (AssignerScope assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerMaster,
                Regular = 0
            })
			{
				assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
					{MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode"}
				});
			}
		}

		/// <summary>
		/// Makes initial assignments
		/// </summary>
		public void MakeInitialAssignments()
		{
            // The 1 and MaxDisplays arguments match the range of display indices, 1 to 12, built
            // in the constructor.
            var mixSelectSwitchGroup = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.PerConsole, 1, MaxDisplays, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.NotSet, 0, 0));
            const int bankNumber = 1;

            List<NetworkFunctionId> mixRxGainIds = new List<NetworkFunctionId>();
            // Builds one select-switch function id per display. With i running from 0 to 11, the
            // regulars are 1 to 12, so the ids line up with the display indices.
            for (int i = 0; i < MaxDisplays; i++)
                mixRxGainIds.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.PerConsole, 1 + i, 0, AssignerFunctionLocation.CurrentServer));

            // The ids are cast to FunctionId for AddBank, and all of them go into bank 1.
            GuiStripSelectSwitchManager.Instance.AddBank(bankNumber, mixRxGainIds.Cast<FunctionId>(), mixSelectSwitchGroup);

            //Master Control
            var masterControlIds = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.PerMaster, 0, 0);
            var masterFunctionIds = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0);
            Singleton<GroupManager>.Instance.Assign(masterControlIds, masterFunctionIds);

            //Global Control
            Singleton<GroupManager>.Instance.Assign(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.PerMaster, 0, 0), new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0));

            //Join Control
            var joinControlIds = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.PerMaster, 0, 0);
            // The screen controls are per master, but their functions are per console.
            var joinFunctionIds = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.PerConsole, 0, 0);
            Singleton<GroupManager>.Instance.Assign(joinControlIds, joinFunctionIds);
        }

        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            // PersistentLink removes the PathLink switch and clears the flag, so a later
            // non-persistent mode assigns the switch again.
            if (MetersDisplayLinkMode.Value == PathLinkMode.PersistentLink)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                previousPath = false;
            }
            else if (!previousPath)
            {
                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.MultiSelect, AssignerFunctionLocation.FrontPanel);
                previousPath = true;
            }
        }

        /// <summary>
        /// Sets both the number of non-master displays and the size of the select-switch bank.
        /// </summary>
        const int MaxDisplays = 12;

        readonly ReadOnlyObservableCollection<MeterDisplayViewModel> m_meterDisplays;
        EnumAssignerControlViewModel<PathLinkMode> m_metersDisplayLinkMode;
        readonly MeterDisplayViewModel m_masterMeterDisplay;

		/// <summary>
		/// Holds whether the path link select switch is assigned
		/// </summary>
        bool previousPath;        
    }
}
