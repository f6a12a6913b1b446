/*
 * Builds the screen page menu's single control group and single function group for the console.
 * The group ids are public statics, so other code can refer to these groups by the same ids the
 * builder uses. The control list and the function list each hold 24 entries that line up by
 * position. In order, these are 18 menu selections, 4 navigation items, and then a power entry and
 * a talkback entry.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    // ScreenPageMenu
    internal class ScreenPageMenuGroups : GroupBuilder
    {
        public ScreenPageMenuGroups( ) { }

        /// <summary>
        /// Both indices are 0, 0, the same per-console form the other builders use for their
        /// groups.
        /// </summary>
        public static ControlGroupId RootControlGroupId = new ControlGroupId( "ScreenPageMenuControls", AssignerRegularity.PerConsole, 0, 0 );
        public static FunctionGroupId RootFunctionGroupId = new FunctionGroupId( "ScreenPageMenuFunctions", AssignerRegularity.PerConsole, 0, 0 );

        protected override void BuildControlGroups( )
        {
            // Built from the shared id, so its name and indices match RootControlGroupId exactly.
            ControlGroup rootGroup = new ControlGroup( RootControlGroupId );
            // The 18 select controls run through the root menu, then the setup menu, then the
            // tools menu. This matches the order of the menu item functions added in
            // BuildFunctionGroups.
            rootGroup.AddControl( "SelectChannelView" );
            rootGroup.AddControl( "SelectAutomation" );
            rootGroup.AddControl( "SelectOverview" );
            rootGroup.AddControl( "SelectEffects" );
            rootGroup.AddControl( "SelectMatrix" );
            rootGroup.AddControl( "SelectScreenQuery" );
            rootGroup.AddControl( "SelectSetup" );
            rootGroup.AddControl( "SelectTools" );
            rootGroup.AddControl( "SelectSetupOptions" );
            rootGroup.AddControl( "SelectSetupConsoleConfig" );
            rootGroup.AddControl( "SelectSetupIO" );
            rootGroup.AddControl( "SelectSetupMelleNor" );
            rootGroup.AddControl( "SelectSetupFileManager" );
            rootGroup.AddControl( "SelectSetupLayerManager" );
            rootGroup.AddControl( "SelectSetupSystemPower" );
            rootGroup.AddControl( "SelectTalkbackGroups" );
            rootGroup.AddControl("SelectSignalSwitcher");
            rootGroup.AddControl("SelectEventManager");

            // put back nav level leds, used by harness and simulator
            rootGroup.AddControl( "ScreenPageSetupOptionsItemCtrl" );
            rootGroup.AddControl( "ScreenPageSetupFileManagerItemCtrl" );
            rootGroup.AddControl( "ScreenPageSetupSystemPowerItemCtrl" );
            rootGroup.AddControl("SelectScreenPageMenuRootItem");

            // Unlike every other control here, this one passes explicit regularity and indices, 1
            // and 0, instead of using the name-only overload.
            rootGroup.AddControl( "SystemPowerButtonPressHoldButton", AssignerRegularity.PerConsole, 1, 0 );

            // used by sim
            rootGroup.AddControl( "TalkbackGroupUiIsVisible" );
        }

        protected override void BuildFunctionGroups( )
        {
            // main menu
            FunctionGroup rootGroup = new FunctionGroup( RootFunctionGroupId );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.ChannelView" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Automation" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Overview" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Effects" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Matrix" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.ScreenQuery" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Setup" );
            rootGroup.AddFunction( "ScreenPageMenuRootItem.Tools" );

            // setup menu items
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.Options" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.ConsoleConfiguration" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.IO" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.MelleNor" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.FileManager" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.LayerManager" );
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.SystemPower" );

            // tools menu items
            rootGroup.AddFunction( "ScreenPageMenuToolsItem.TalkbackGroups" );
            rootGroup.AddFunction("ScreenPageMenuToolsItem.SignalSwitcher");
            rootGroup.AddFunction("ScreenPageMenuToolsItem.EventManager");

            // put back nav level leds, used by harness and simulator
            rootGroup.AddFunction( "ScreenPageMenuSetupOptionsItem" );
            rootGroup.AddFunction( "ScreenPageMenuSetupFileManagerItem" );
            rootGroup.AddFunction( "ScreenPageMenuSetupSystemPowerItem" );
            rootGroup.AddFunction("ScreenPageMenuRootItem");

            // This line and the next bring the list to 24 entries. They pair with the power
            // press-and-hold control and the talkback visibility control at the end of the control
            // group.
            rootGroup.AddFunction( "ScreenPageMenuSetupItem.SystemPower" ); // <- Fader
            rootGroup.AddFunction("ScreenPageFullSetupItemTalkbackGroups"); // <- Buttons
        }
    }
}
