/*
 * Builds five radial page trees for the control tile path encoders: a home page, a mute group
 * master page, user buttons and menu buttons pages backed by soft keys, and an automation page.
 * Each page is a three-level chain of page, sub page and group. The group's children are added in
 * slot order, with blank groups holding unused positions so that later entries land at the right
 * index. Each leaf group gets four function slots: one real function or placeholder, and three
 * NoFunctionId fillers. Soft key leaves are also registered with the shared
 * SlaveSoftKeyFunctionGroups instance under their soft key group id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;

namespace SmallScreen;
internal partial class StubOptionsActivityQueue : GroupBuilder
{
	/// <summary>
	/// Builds all five trees in one pass with no parameters. Its only field read is lockPosition,
	/// which sets how many trailing blanks pad the home, mute group, user button and menu button
	/// groups. Soft key leaves are passed to AddSoftKeyFunctionGroups as they are built, so each
	/// call of this method makes those twenty registrations again.
	/// </summary>
	private void NavigateConfig()
	{
		// The page holds one sub page, which holds one group. Leaves hang off that group, so a
		// leaf's position in the layout is set purely by the order in which children are added to
		// functionGroup3.
		FunctionGroup functionGroup = new FunctionGroup("ControlTilePathEncodersFunctions.HomePage", AssignerRegularity.Radial);
		FunctionGroup functionGroup2 = new FunctionGroup("ControlTilePathEncodersFunctions.HomeSubPage", AssignerRegularity.Radial);
		functionGroup.AddFunctionGroup(functionGroup2);
		FunctionGroup functionGroup3 = new FunctionGroup("ControlTilePathEncodersFunctions.HomeGroup", AssignerRegularity.Radial);
		functionGroup2.AddFunctionGroup(functionGroup3);
		// Seven blank children take positions 1 to 7, the whole left column plus the top of the
		// right column, so the first real entry, R2, lands at position 8.
		for (int i = 1; i <= 7; i++)
		{
			functionGroup3.AddBlankFunctionGroup();
		}
		// Every leaf has four function slots filled in call order. The real function goes first,
		// and the three NoFunctionId calls fill the rest so each leaf keeps four entries.
		FunctionGroup functionGroup4 = new FunctionGroup("CTPEFuncs.Home.R2", AssignerRegularity.Radial);
		functionGroup3.AddFunctionGroup(functionGroup4);
		// Home entries use Toggled regularity and Local location, with zero for both numeric
		// arguments. The mute group entries below differ: they pass a running index.
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "SelectControlTileEQ", AssignerRegularity.Toggled, 0, 0, AssignerFunctionLocation.Local);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		// The same variable is reassigned for each row. R3 to R6 take positions 9 to 12 in add
		// order, so reordering these blocks reorders the rows.
		functionGroup4 = new FunctionGroup("CTPEFuncs.Home.R3", AssignerRegularity.Radial);
		functionGroup3.AddFunctionGroup(functionGroup4);
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "SelectControlTileMuteGroupMasters", AssignerRegularity.Toggled, 0, 0, AssignerFunctionLocation.Local);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4 = new FunctionGroup("CTPEFuncs.Home.R4", AssignerRegularity.Radial);
		functionGroup3.AddFunctionGroup(functionGroup4);
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "SelectControlTileUserButtons", AssignerRegularity.Toggled, 0, 0, AssignerFunctionLocation.Local);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4 = new FunctionGroup("CTPEFuncs.Home.R5", AssignerRegularity.Radial);
		functionGroup3.AddFunctionGroup(functionGroup4);
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "SelectControlTileMenuButtons", AssignerRegularity.Toggled, 0, 0, AssignerFunctionLocation.Local);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4 = new FunctionGroup("CTPEFuncs.Home.R6", AssignerRegularity.Radial);
		functionGroup3.AddFunctionGroup(functionGroup4);
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "SelectControlTileAutomation", AssignerRegularity.Toggled, 0, 0, AssignerFunctionLocation.Local);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
		// Pads from position 13 up to and including lockPosition. If lockPosition is 12 or less,
		// the loop adds nothing and the group ends at 12 children. With lockPosition 16, four
		// blanks fill positions 13 to 16.
		for (int j = 13; j <= lockPosition; j++)
		{
			functionGroup3.AddBlankFunctionGroup();
		}
		// The mute group master page uses the same three-level chain. Its group holds two columns
		// of five master switches with indices 1 to 10.
		FunctionGroup functionGroup5 = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupMastersPage", AssignerRegularity.Radial);
		FunctionGroup functionGroup6 = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupMastersSubPage", AssignerRegularity.Radial);
		functionGroup5.AddFunctionGroup(functionGroup6);
		FunctionGroup functionGroup7 = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupsMasterGroup", AssignerRegularity.Radial);
		functionGroup6.AddFunctionGroup(functionGroup7);
		// A blank at position 1 makes the loop's first switch, L2, take position 2.
		functionGroup7.AddBlankFunctionGroup();
		// k runs from 1 to 5 and is passed as the switch index, while the name uses k + 1. So k =
		// 1 gives "CTPEFuncs.MuteGroups.L2" with index 1, and k = 5 gives L6 with index 5. These
		// switches are Continuous and Network, unlike the Local, Toggled home entries.
		for (int k = 1; k <= 5; k++)
		{
			FunctionGroup functionGroup8 = new FunctionGroup("CTPEFuncs.MuteGroups.L" + (k + 1), AssignerRegularity.Radial);
			functionGroup7.AddFunctionGroup(functionGroup8);
			GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup8, "MuteGroupingMasterSwitch", AssignerRegularity.Continuous, 0, k, AssignerFunctionLocation.Network);
			functionGroup8.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup8.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup8.AddFunction(GroupBuilder.NoFunctionId);
		}
		// A blank at position 7 leaves the top of the right column empty, matching position 1 on
		// the left.
		functionGroup7.AddBlankFunctionGroup();
		// l carries the index on from 6 to 10, while the name subtracts 4. So l = 6 gives R2 with
		// index 6, and l = 10 gives R6 with index 10. Together with the left loop, the switches
		// cover indices 1 to 10 with no gap or repeat.
		for (int l = 6; l <= 10; l++)
		{
			FunctionGroup functionGroup9 = new FunctionGroup("CTPEFuncs.MuteGroups.R" + (l - 4), AssignerRegularity.Radial);
			functionGroup7.AddFunctionGroup(functionGroup9);
			GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup9, "MuteGroupingMasterSwitch", AssignerRegularity.Continuous, 0, l, AssignerFunctionLocation.Network);
			functionGroup9.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup9.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup9.AddFunction(GroupBuilder.NoFunctionId);
		}
		// Pads from 13 to lockPosition, exactly as for the home group.
		for (int m = 13; m <= lockPosition; m++)
		{
			functionGroup7.AddBlankFunctionGroup();
		}
		FunctionGroup functionGroup10 = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsPage", AssignerRegularity.Radial);
		FunctionGroup functionGroup11 = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsSubPage", AssignerRegularity.Radial);
		functionGroup10.AddFunctionGroup(functionGroup11);
		FunctionGroup functionGroup12 = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsGroup", AssignerRegularity.Radial);
		functionGroup11.AddFunctionGroup(functionGroup12);
		// Reads the shared instance and discards the value. Each registration below reads
		// TheInstance again instead of holding it in a local, unlike the menu buttons block.
		_ = SlaveSoftKeyFunctionGroups.TheInstance;
		// Every user button leaf takes its soft key index from this one group id, so changing it
		// moves all ten entries together.
		SoftKeyGroupId key = SoftKeyGroupId.GL_UserIsolate;
		functionGroup12.AddBlankFunctionGroup();
		// Soft key leaves start with a placeholder instead of a named function.
		// GetSoftKeyIndexForConfigurationIndex maps configuration index 1 of key to a soft key
		// index, and the three fillers follow as in the other leaves.
		SoftKeyFunctionGroup softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L2", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 1));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		// Each leaf is registered after its four slots are filled, and in configuration index
		// order 1 through 10. The groups therefore reach the shared instance under key in the same
		// order as their layout positions.
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		// L3 to L6 repeat the L2 pattern with configuration indices 2 to 5. On the left side the
		// label number is always one more than the index, so the label and the index must be
		// changed together.
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L3", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 2));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L4", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 3));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L5", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 4));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L6", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 5));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		// A blank takes position 7. R2 to R6 then use configuration indices 6 to 10, so each label
		// number is the index minus 4, as in the mute group block.
		functionGroup12.AddBlankFunctionGroup();
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R2", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 6));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R3", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 7));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R4", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 8));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R5", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 9));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		softKeyFunctionGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R6", AssignerRegularity.Radial);
		functionGroup12.AddFunctionGroup(softKeyFunctionGroup);
		softKeyFunctionGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key, 10));
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);
		SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(key, softKeyFunctionGroup);
		// Pads the user buttons group from 13 to lockPosition, the same as the home and mute
		// groups.
		for (int n = 13; n <= lockPosition; n++)
		{
			functionGroup12.AddBlankFunctionGroup();
		}
		// The menu buttons page mirrors the user buttons page, but every leaf is keyed to
		// GL_MenuButtons.
		FunctionGroup functionGroup13 = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsPage", AssignerRegularity.Radial);
		FunctionGroup functionGroup14 = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsSubPage", AssignerRegularity.Radial);
		functionGroup13.AddFunctionGroup(functionGroup14);
		FunctionGroup functionGroup15 = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsGroup", AssignerRegularity.Radial);
		functionGroup14.AddFunctionGroup(functionGroup15);
		// Holds the shared instance in a local, which is used for all ten registrations below.
		SlaveSoftKeyFunctionGroups theInstance = SlaveSoftKeyFunctionGroups.TheInstance;
		SoftKeyGroupId key2 = SoftKeyGroupId.GL_MenuButtons;
		// A blank takes position 1. L2 to L6 below use configuration indices 1 to 5 of key2.
		functionGroup15.AddBlankFunctionGroup();
		SoftKeyFunctionGroup softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L2", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 1));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		// Each registration uses key2, so these ten groups are filed under the menu buttons id and
		// not under the user buttons id.
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L3", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 2));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L4", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 3));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L5", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 4));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L6", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 5));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		// A blank takes position 7. R2 to R6 use configuration indices 6 to 10, again the label
		// number minus... the index minus 4 equals the label number.
		functionGroup15.AddBlankFunctionGroup();
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R2", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 6));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R3", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 7));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R4", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 8));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R5", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 9));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		softKeyFunctionGroup2 = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R6", AssignerRegularity.Radial);
		functionGroup15.AddFunctionGroup(softKeyFunctionGroup2);
		softKeyFunctionGroup2.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(key2, 10));
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		softKeyFunctionGroup2.AddFunction(GroupBuilder.NoFunctionId);
		theInstance.AddSoftKeyFunctionGroups(key2, softKeyFunctionGroup2);
		// Same trailing padding to lockPosition as the other groups.
		for (int num = 13; num <= lockPosition; num++)
		{
			functionGroup15.AddBlankFunctionGroup();
		}
		// The automation group has a fixed layout of fifteen children and no lockPosition padding:
		// L1 at 1, blanks at 2 to 6, R1 at 7, blanks at 8 to 12, then a blank, B2 and a blank at
		// 13 to 15.
		FunctionGroup functionGroup16 = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationPage", AssignerRegularity.Radial);
		FunctionGroup functionGroup17 = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationSubPage", AssignerRegularity.Radial);
		functionGroup16.AddFunctionGroup(functionGroup17);
		FunctionGroup functionGroup18 = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationGroup", AssignerRegularity.Radial);
		functionGroup17.AddFunctionGroup(functionGroup18);
		FunctionGroup functionGroup19 = new FunctionGroup("CTPEFuncs.Automation.L1", AssignerRegularity.Radial);
		functionGroup18.AddFunctionGroup(functionGroup19);
		// This function is Continuous and Network, with zero for both numeric arguments.
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup19, "Cue Navigator Fire", AssignerRegularity.Continuous, 0, 0, AssignerFunctionLocation.Network);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		// Five blanks fill positions 2 to 6, the rest of the left column.
		for (int num2 = 2; num2 <= 6; num2++)
		{
			functionGroup18.AddBlankFunctionGroup();
		}
		// The same variable is reused, so R1 takes position 7, the top of the right column.
		functionGroup19 = new FunctionGroup("CTPEFuncs.Automation.R1", AssignerRegularity.Radial);
		functionGroup18.AddFunctionGroup(functionGroup19);
		// This function is Local, unlike the two Network functions on this page.
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup19, "SceneListToggle", AssignerRegularity.Continuous, 0, 0, AssignerFunctionLocation.Local);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		// Five blanks fill positions 8 to 12. The single blank after the loop takes position 13.
		for (int num3 = 8; num3 <= 12; num3++)
		{
			functionGroup18.AddBlankFunctionGroup();
		}
		functionGroup18.AddBlankFunctionGroup();
		// B2 takes position 14, between two blanks.
		functionGroup19 = new FunctionGroup("CTPEFuncs.Automation.B2", AssignerRegularity.Radial);
		functionGroup18.AddFunctionGroup(functionGroup19);
		// Here the three fillers come first and the real function goes in the fourth slot. This is
		// the reverse of every other leaf in this method.
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		functionGroup19.AddFunction(GroupBuilder.NoFunctionId);
		GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup19, "Cue Navigator Scroll", AssignerRegularity.Continuous, 0, 0, AssignerFunctionLocation.Network);
		// A closing blank takes position 15. Nothing is added after it, so the automation group
		// ends with fifteen children whatever lockPosition is.
		functionGroup18.AddBlankFunctionGroup();
	}
}
