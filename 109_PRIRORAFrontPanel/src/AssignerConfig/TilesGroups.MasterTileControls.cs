/*
 * Builds the control-group trees for a master tile inside the partial TilesGroups builder, which
 * derives from GroupBuilder. Every group id comes from a ControlGroupSpecifier with
 * AssignerRegularity.PerConsole and zero arguments plus a name string. Controls are then added to
 * groups by name, and sub-groups are nested with AddControlGroup. The method creates seven
 * top-level groups: keypad, general master controls, mute/user, master and focus fader setup, and
 * master and focus fader strips. Besides its literal names, the only outside value it reads is
 * NumMuteUserSwitches, which sets how many per-switch mute groups are made.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
	partial class TilesGroups : GroupBuilder
	{
		/// <summary>
		/// Works in straight-line steps, each building one local group tree, so the sections can be
		/// reordered or edited one at a time. The trees are linked only through the AddControlGroup
		/// calls inside each section, never across sections.
		/// </summary>
		private void BuildMasterTileControlGroups()
		{
			#region MasterTileControlGroups
			// The specifier is built with AssignerRegularity.PerConsole and 0, like every group id in
			// this method. Group ids therefore differ only by their name string.
			var masterTileControlId = new ControlGroupSpecifier(
				AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.KeypadControls");

			// Holds the keypad controls as one flat group with no nested sub-groups.
			var masterTileControlGroup = new ControlGroup(masterTileControlId);

			// The loop runs j = 1 to 12 inclusive, so the group gets twelve controls that share
			// one name.
			for (var j = 1; j <= 12; ++j)
			{
				// The fourth argument carries the key index, which is the only thing that tells
				// the twelve MenuSwitch entries apart. Every other single control in this method
				// passes null there.
				masterTileControlGroup.AddControl("MasterTile.MenuSwitch", null, null, j, AssignerControlLocation.ControlSurface);
			}

			#endregion
		
			// This is the general master-tile group. It takes the encoder sets, the output and
			// clear switches, three nested sub-groups (solo selectors, solo switches and CueNav)
			// and the automation switches.
			var masterControlsId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTileControls");
			var masterControls = new ControlGroup(masterControlsId);
			masterControls.AddControl("MasterTile.Talkback1.Encoder.Position", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback1.Encoder.Switch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback1.Encoder.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback1.Encoder.Flag", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback2.Encoder.Position", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback2.Encoder.Switch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback2.Encoder.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback2.Encoder.Flag", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo1.Encoder.Position", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo1.Encoder.Switch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo1.Encoder.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo1.Encoder.Flag", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo2.Encoder.Position", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo2.Encoder.Switch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo2.Encoder.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo2.Encoder.Flag", null, null, null, AssignerControlLocation.ControlSurface);

			// These four switches sit directly on masterControls, not in a sub-group. Each
			// talkback section gets an OutSwitch and each solo section gets a ClearSwitch.
			masterControls.AddControl("MasterTile.Talkback1.OutSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Talkback2.OutSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo1.ClearSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Solo2.ClearSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			// The two solo SelectSwitch controls go in their own nested group rather than straight
			// on masterControls.
			var soloSelectControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTileSoloSelectors");
			var soloSelectControls = new ControlGroup(soloSelectControlId);
			// The sub-group is attached to masterControls before its two controls are added to it.
			// The same attach-then-fill order is used for every nested group below.
			masterControls.AddControlGroup(soloSelectControls);
			soloSelectControls.AddControl("MasterTile.Solo1.SelectSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			soloSelectControls.AddControl("MasterTile.Solo2.SelectSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			// This nested group holds indexed output-select switches rather than individually
			// named controls.
			var masterSwitchControlsId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.SoloSwitches");
			var masterSwitchControls = new ControlGroup(masterSwitchControlsId);
			masterControls.AddControlGroup(masterSwitchControls);
			// The loop runs i = 1 to 3 inclusive, so there are three OutputSelectSwitch entries
			// with indices 1, 2 and 3 passed as the fourth argument.
			for (int i = 1; i <= 3; i++)
			{
				masterSwitchControls.AddControl("MasterTile.Solo.OutputSelectSwitch", null, null, i, AssignerControlLocation.ControlSurface);
			}
			#region CueNav Controls
			// The automation switches from GroupSwitch through UndoSwitch are added straight to
			// masterControls. Only Up, Down and Go go into the CueNav sub-group below.
			masterControls.AddControl("MasterTile.Automation.GroupSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.GroupSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.AbsSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.RelSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			masterControls.AddControl("MasterTile.Automation.PrevSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.NewSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.AutoSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.HomeSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.StoreSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.UndoSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			// Unlike the other groups, this one is built inline, without a separate id variable.
			// Its id is still made the same way, from a PerConsole specifier and a name.
			var cueNav = new ControlGroup(
				new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.Controls.CueNav"));
			masterControls.AddControlGroup(cueNav);
			cueNav.AddControl("MasterTile.Automation.UpSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			cueNav.AddControl("MasterTile.Automation.DownSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			cueNav.AddControl("MasterTile.Automation.GoSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			// Flag and BitmapDisplay come after the CueNav group in the code but are added to
			// masterControls, not to cueNav.
			masterControls.AddControl("MasterTile.Automation.Flag", null, null, null, AssignerControlLocation.ControlSurface);
			masterControls.AddControl("MasterTile.Automation.BitmapDisplay", null, null, null, AssignerControlLocation.ControlSurface);
			#endregion

			#region Mute User Controls
			// This top-level group holds the mode switch and its two LEDs directly, and nests a
			// container for the per-switch groups.
			var muteUserControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MuteUserControls");
			var muteUserControlGroup = new ControlGroup(muteUserControlId);
			muteUserControlGroup.AddControl("MasterTile.MuteUserModeSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			muteUserControlGroup.AddControl("MasterTile.MuteModeLed", null, null, null, AssignerControlLocation.ControlSurface);
			muteUserControlGroup.AddControl("MasterTile.UserModeLed", null, null, null, AssignerControlLocation.ControlSurface);

			// This container takes one child group per mute/user switch. Its own id uses the same
			// name string that the children pass to their constructor.
			var muteUserSwitchControlsId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MuteUserSwitchControls");
			var muteUserSwitchControlsGroup = new ControlGroup(muteUserSwitchControlsId);
			muteUserControlGroup.AddControlGroup(muteUserSwitchControlsGroup);
			// Mute Push Controls
			for (var i = 1; i <= NumMuteUserSwitches; ++i)
			{
				// This uses a different ControlGroup constructor: a name, a regularity, then 0 and
				// the loop index i. Only that last argument separates the children from each other
				// and from the container built with 0 and 0. For example, i = 2 gives a group
				// named MasterTile.MuteUserSwitchControls with a final argument of 2.
				var muteUserSwitchControlGroup = new ControlGroup(
					"MasterTile.MuteUserSwitchControls", AssignerRegularity.PerConsole, 0, i);
				muteUserSwitchControlsGroup.AddControlGroup(muteUserSwitchControlGroup);
				// Each child group holds the same two controls, so every switch has a plain entry
				// and a .PH entry, and both have a null index.
				muteUserSwitchControlGroup.AddControl("MasterTile.MuteUserSwitch", null, null, null, AssignerControlLocation.ControlSurface);
				muteUserSwitchControlGroup.AddControl("MasterTile.MuteUserSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);
			}
			#endregion

			#region Master Fader Setup Controls
			// The master and focus fader setup sections mirror each other. Each has an OnCallPress
			// control at the group level and a nested per-mode group that holds the CallSwitch
			// variants.
			var masterFaderSetupControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MasterFaderSetupControls");
			var masterFaderSetupControls = new ControlGroup(masterFaderSetupControlId);
			// This control uses AssignerControlLocation.Here instead of ControlSurface. The only
			// other control in the method that does so is FocusFaderSetup.OnCallPress.
			masterFaderSetupControls.AddControl("MasterFaderSetup.OnCallPress", null, null, null, AssignerControlLocation.Here);

			var masterFaderPerModeSetupControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MasterFaderSetupPerModeControls");
			var masterFaderPerModeSetupControls = new ControlGroup(masterFaderPerModeSetupControlId);
			masterFaderSetupControls.AddControlGroup(masterFaderPerModeSetupControls);
			// The master per-mode group has two CallSwitch entries, the plain one and .PH. The
			// focus counterpart adds a third, .DT.
			masterFaderPerModeSetupControls.AddControl("MasterTile.Main.CallSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterFaderPerModeSetupControls.AddControl("MasterTile.Main.CallSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);
			#endregion

			#region Focus Fader Setup Controls
			var focusFaderSetupControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.FocusFaderSetupControls");
			var focusFaderSetupControls = new ControlGroup(focusFaderSetupControlId);
			focusFaderSetupControls.AddControl("FocusFaderSetup.OnCallPress", null, null, null, AssignerControlLocation.Here);

			var focusFaderPerModeSetupControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.FocusFaderSetupPerModeControls");
			var focusFaderPerModeSetupControls = new ControlGroup(focusFaderPerModeSetupControlId);
			focusFaderSetupControls.AddControlGroup(focusFaderPerModeSetupControls);
			focusFaderPerModeSetupControls.AddControl("MasterTile.Focus.CallSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			focusFaderPerModeSetupControls.AddControl("MasterTile.Focus.CallSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);
			// The .DT variant appears only in the focus per-mode group, so the two setup sections
			// are not exactly symmetric.
			focusFaderPerModeSetupControls.AddControl("MasterTile.Focus.CallSwitch.DT", null, null, null, AssignerControlLocation.ControlSurface);
			#endregion

			#region Master Fader Controls
			// The master and focus fader strips share one layout. Each has a solo switch and a
			// Query, then Query.Content nesting that holds the Q switch pair. It then lists the
			// mute switch, fader touch and position, and the signal, gate and comp meters.
			var masterFaderControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MasterFaderControls");
			var masterFaderControls = new ControlGroup(masterFaderControlId);
			masterFaderControls.AddControl("MasterTile.Main.SoloSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			// The Query group holds no controls of its own. It only wraps the Content group, so
			// the Q switches sit two levels below the fader group.
			var masterFaderQueryControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MasterFaderControls.Query");
			var masterFaderQueryControls = new ControlGroup(masterFaderQueryControlId);
			masterFaderControls.AddControlGroup(masterFaderQueryControls);

			var masterFaderQueryContentControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.MasterFaderControls.Query.Content");
			var masterFaderQueryContentControls = new ControlGroup(masterFaderQueryContentControlId);
			masterFaderQueryControls.AddControlGroup(masterFaderQueryContentControls);

			masterFaderQueryContentControls.AddControl("MasterTile.Main.QSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			masterFaderQueryContentControls.AddControl("MasterTile.Main.QSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);

			// The mute switch is added after the query nesting, but it goes onto
			// masterFaderControls, not onto any query group.
			masterFaderControls.AddControl("MasterTile.Main.MuteSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			masterFaderControls.AddControl("MasterTile.Main.Fader.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			masterFaderControls.AddControl("MasterTile.Main.Fader.Position", null, null, null, AssignerControlLocation.ControlSurface);

			masterFaderControls.AddControl("MasterTile.Main.Meter.Signal", null, null, null, AssignerControlLocation.ControlSurface);
			masterFaderControls.AddControl("MasterTile.Main.Meter.Gate", null, null, null, AssignerControlLocation.ControlSurface);
			masterFaderControls.AddControl("MasterTile.Main.Meter.Comp", null, null, null, AssignerControlLocation.ControlSurface);
			#endregion

			#region Focus Fader Controls
			// Mirrors the master fader section, swapping the Main prefix for Focus. A change to
			// one strip's layout usually needs the same change in the other.
			var focusFaderControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.FocusFaderControls");
			var focusFaderControls = new ControlGroup(focusFaderControlId);
			focusFaderControls.AddControl("MasterTile.Focus.SoloSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			// As with the master strip, this Query group only wraps the Content group below it.
			var focusFaderQueryControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.FocusFaderControls.Query");
			var focusFaderQueryControls = new ControlGroup(focusFaderQueryControlId);
			focusFaderControls.AddControlGroup(focusFaderQueryControls);

			var focusFaderQueryContentControlId = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 0, 0).ToControlGroupId("MasterTile.FocusFaderControls.Query.Content");
			var focusFaderQueryContentControls = new ControlGroup(focusFaderQueryContentControlId);
			focusFaderQueryControls.AddControlGroup(focusFaderQueryContentControls);

			focusFaderQueryContentControls.AddControl("MasterTile.Focus.QSwitch", null, null, null, AssignerControlLocation.ControlSurface);
			focusFaderQueryContentControls.AddControl("MasterTile.Focus.QSwitch.PH", null, null, null, AssignerControlLocation.ControlSurface);

			// Like the master strip's mute switch, this is added directly to the fader group after
			// the query nesting.
			focusFaderControls.AddControl("MasterTile.Focus.MuteSwitch", null, null, null, AssignerControlLocation.ControlSurface);

			focusFaderControls.AddControl("MasterTile.Focus.Fader.Touch", null, null, null, AssignerControlLocation.ControlSurface);
			focusFaderControls.AddControl("MasterTile.Focus.Fader.Position", null, null, null, AssignerControlLocation.ControlSurface);

			focusFaderControls.AddControl("MasterTile.Focus.Meter.Signal", null, null, null, AssignerControlLocation.ControlSurface);
			focusFaderControls.AddControl("MasterTile.Focus.Meter.Gate", null, null, null, AssignerControlLocation.ControlSurface);
			focusFaderControls.AddControl("MasterTile.Focus.Meter.Comp", null, null, null, AssignerControlLocation.ControlSurface);
			#endregion
		}
	}
}
