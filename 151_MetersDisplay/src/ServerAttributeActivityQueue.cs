/*
 * Fills control groups and function groups for a meters display by overriding two GroupBuilder
 * hooks, each of which calls four builders in a fixed order: screen, global, strip, master. The
 * control side builds a screen group with one link-mode control and a global group that nests one
 * subgroup per generic regular from 1 to 12 plus a master subgroup. It also builds twelve
 * per-strip groups of five meter controls and one master group with the same five. The function
 * side follows the same order, but its strip groups come from every path regularity in
 * PathRegularityConfig plus one blank foreign-strip group. No builder keeps a built group in a
 * field or returns it, so the builders share no state.
 */
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterSlots;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
	/// <summary>
	/// This class is used to create control and function groups
	/// </summary>
	internal class ServerAttributeActivityQueue : GroupBuilder
	{
		/// <summary>
		/// The four builders read no shared state, so their order only decides the order in which
		/// the groups are constructed.
		/// </summary>
		protected override void BuildControlGroups()
		{
			BuildScreenControlGroup ();
			BuildGlobalControlGroup ();
			BuildStripControlGroups ();
			BuildMasterControlGroup ();
		}

		protected override void BuildFunctionGroups()
		{
			BuildScreenFunctionGroup ();
			BuildGlobalFunctionGroup ();
			BuildStripFunctionGroups ();
			BuildMasterFunctionGroup ();
		}

		#region Control Groups

		private void BuildScreenControlGroup()
		{
			var ControlGroup = new ControlGroup (new ControlGroupId ("MetersDisplayScreen", AssignerRegularity.NetworkProject));
			ControlGroup.AddControl ("MetersDisplayScreenControls.LinkMode", null, null, null);
		}

		private void BuildGlobalControlGroup()
		{
			var ControlGroup = new ControlGroup (new ControlGroupId ("GlobalMeterDisplayControls", AssignerRegularity.NetworkProject));

			// Specifiers are requested for Generic regularity with bounds 1 and 12, the same range
			// the strip control loop below uses.
			foreach (var Specifier in GetControlGroupSpecifiers (regularity: AssignerRegularity.Generic, minRegular: 1, maxRegular: 12))
			{
				var SubControlGroup = new ControlGroup (Specifier.ToControlGroupId ("MetersDisplay.GlobalControls"));
				ControlGroup.AddControlGroup (SubControlGroup);

				SubControlGroup.AddControl ("MetersDisplay.GlobalControls.LinkMode", null, null, null);
				SubControlGroup.AddControl ("MetersDisplay.GlobalControls.SelectSwitch", null, null, null);
			}

			// The master subgroup is added after the loop, so it follows all per-strip subgroups.
			var MasterControlGroup = new ControlGroup ("MasterMetersDisplay.GlobalControls", AssignerRegularity.NetworkProject);
			ControlGroup.AddControlGroup (MasterControlGroup);
			MasterControlGroup.AddControl ("MasterMeterDisplay.GlobalControls.LinkMode", null, null, null);
			MasterControlGroup.AddControl ("MasterMeterDisplay.GlobalControls.SelectSwitch", null, null, null);
		}

		private void BuildStripControlGroups()
		{
			// Index runs from 1 to 12 inclusive, giving twelve groups; changing the strip count
			// means changing this bound and the maxRegular of 12 in the global builders.
			for (int Index = 1; Index <= 12; Index++)
			{
				var ControlGroup = new ControlGroup ("MetersDisplayControls", AssignerRegularity.Generic, Index);
				ControlGroup.AddControl ("MetersDisplay.SignalMeter", null, null, null);
				ControlGroup.AddControl ("MetersDisplay.MeterVisibility", null, null, null);
				ControlGroup.AddControl ("MetersDisplay.MeterAutoExpand", null, null, null);
				ControlGroup.AddControl ("MetersDisplay.ChannelBarSelect", null, null, null);
				ControlGroup.AddControl ("MetersDisplay.ToggleExpansion", null, null, null);
			}
		}

		private void BuildMasterControlGroup()
		{
			// The five control names and their order are the same as in each strip group, with the
			// MasterMeterDisplay prefix.
			var MasterControlGroup = new ControlGroup ("MasterMeterDisplayControls", AssignerRegularity.NetworkProject);
			MasterControlGroup.AddControl ("MasterMeterDisplay.SignalMeter", null, null, null);
			MasterControlGroup.AddControl ("MasterMeterDisplay.MeterVisibility", null, null, null);
			MasterControlGroup.AddControl ("MasterMeterDisplay.MeterAutoExpand", null, null, null);
			MasterControlGroup.AddControl ("MasterMeterDisplay.ChannelBarSelect", null, null, null);
			MasterControlGroup.AddControl ("MasterMeterDisplay.ToggleExpansion", null, null, null);
		}

		#endregion

		#region Function Groups

		private void BuildScreenFunctionGroup()
		{
			// This uses Project regularity, while the screen control group uses NetworkProject.
			var Group = new FunctionGroup (new FunctionGroupId ("MetersDisplayScreenFunctions", AssignerRegularity.Project));
			Group.AddFunction ("PathLink.Mode", function: AssignerFunctionLocation.NetworkUserData);
		}

		private void BuildGlobalFunctionGroup()
		{
			var Group = new FunctionGroup (new FunctionGroupId ("GlobalMeterDisplayFunctions", AssignerRegularity.NetworkProject));

			foreach (var Specifier in GetFunctionGroupSpecifiers (regularity: AssignerRegularity.Generic, minRegular: 1, maxRegular: 12))
			{
				var SubGroup = new FunctionGroup (Specifier.ToFunctionGroupId ("GlobalStripFunctions"));
				Group.AddFunctionGroup (SubGroup);

				// Each subgroup gets two functions, the same count and order as the LinkMode and
				// SelectSwitch controls of its control subgroup. For example, the specifier with
				// Regular 3 gives SelectSwitch minRegular 3 and maxRegular 0.
				SubGroup.AddFunction ("PathLink.Mode", AssignerRegularity.Project, 0, 0, function: AssignerFunctionLocation.NetworkUserData);
				SubGroup.AddFunction ("MetersDisplayFunctions.SelectSwitch", regularity: AssignerRegularity.Generic, minRegular: Specifier.Regular, maxRegular: 0);
			}


			var MasterFunctionGroup = new FunctionGroup ("GlobalMasterFunctions", AssignerRegularity.NetworkProject);
			Group.AddFunctionGroup (MasterFunctionGroup);
			// These two NoFunctionId entries fill the two slots that match the master control
			// subgroup's two controls.
			MasterFunctionGroup.AddFunction (NoFunctionId);
			MasterFunctionGroup.AddFunction (NoFunctionId);
		}

		private void BuildStripFunctionGroups()
		{
			// SelectMany flattens the specifiers of every regularity in AllPathRegularities into
			// one sequence.
			var Specifiers = PathRegularityConfig.AllPathRegularities.SelectMany (Regularity => GetFunctionGroupSpecifiers (regularity: Regularity));

			foreach (var Specifier in Specifiers)
			{
				// ledOn is true for every regularity that is not a VCA, but it only takes effect
				// when HasMeter returns false.
				BuildStripFunctionGroup (Specifier.ToFunctionGroupId ("MetersDisplayFunctions"), PathRegularityConfig.HasMeter (Specifier.Regularity, true),
				             !PathRegularityConfig.IsVca (Specifier.Regularity));
			}

			// Passing false twice gives the blank group NoFunctionId and LedOffId in its first two
			// slots.
			BuildStripFunctionGroup (new FunctionGroupId ("BlankMetersDisplayFunction", AssignerRegularity.ProjectForeignStrip), false, false);
		}

		/// <summary>
		/// Both branches add exactly five functions, the same count as the controls in each strip
		/// control group.
		/// </summary>
		private void BuildStripFunctionGroup(FunctionGroupId groupId, bool hasMeter, bool ledOn)
		{
			var Group = new FunctionGroup (groupId);

			if (hasMeter)
			{
				Group.AddFunction ("Meter", function: AssignerFunctionLocation.ProjectUserData);
				Group.AddFunction (LedOnId);
				Group.AddFunction ("MeterExpanded", AssignerRegularity.ProjectForeignStrip, 0, 0, function: AssignerFunctionLocation.NetworkUserData);
				Group.AddFunction ("IsMasterSelectedPath", function: AssignerFunctionLocation.NetworkUserData);
				Group.AddFunction ("MeterExpanded", AssignerRegularity.ProjectForeignStrip, 0, 0, function: AssignerFunctionLocation.NetworkUserData);

				// Because of this early return, ledOn is ignored whenever hasMeter is true.
				return;
			}

			Group.AddFunction (NoFunctionId);
			// For example, a VCA regularity without a meter passes ledOn false, so it gets
			// LedOffId.
			Group.AddFunction (ledOn ? LedOnId : LedOffId);
			Group.AddFunction ("MeterExpanded", AssignerRegularity.ProjectForeignStrip, 0, 0, function: AssignerFunctionLocation.NetworkUserData);
			Group.AddFunction (NoFunctionId);
			Group.AddFunction ("MeterExpanded", AssignerRegularity.ProjectForeignStrip, 0, 0, function: AssignerFunctionLocation.NetworkUserData);
		}

		private void BuildMasterFunctionGroup()
		{
			var MasterFunctionGroup = new FunctionGroup ("MasterMeterDisplayFunctions", AssignerRegularity.NetworkProject);
			// The function objects are constructed only so their Id can be passed on.
			MasterFunctionGroup.AddFunction (new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.ProjectForeignStrip, 0, 0, function: "MasterFaderPath").Id);
			MasterFunctionGroup.AddFunction (LedOnId);
			MasterFunctionGroup.AddFunction (LedOffId);
			MasterFunctionGroup.AddFunction (new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.NetworkProject, 0, 0).Id);
			MasterFunctionGroup.AddFunction (NoFunctionId);
		}

		#endregion
	}
}
