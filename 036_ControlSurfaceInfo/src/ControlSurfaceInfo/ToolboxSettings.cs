/*
 * Singleton that owns the tile test mode value and the ways of changing it. The constructor
 * creates a private StubTable output named "TileTestMode" starting at TileTestOff. It then builds
 * four panel switches, one per TileTestModeType, and registers a "TEST" command group (Off, Test,
 * Soak, Mole) under the "TIleconfig" plugin. Each command pushes its mode to StubTable's displays,
 * and switch input reaches the same displays through Input. PackageLayout assigns event controls
 * by that same "TileTestMode" name and reacts to their display changes.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;

namespace ControlSurfaceInfo
{
    /// <summary>
    /// Tile test mode.
    /// </summary>
    public class ToolboxSettings : Singleton<ToolboxSettings>
    {
        /// <summary>
        /// Simply provides an output point for the assigner.
        /// </summary>
        private class StubTable : AssignerFunction
        {
            /// <summary>
            /// Passes the caller's name, access level and two ints straight to AssignerFunction.
            /// The output starts showing TileTestOff.
            /// </summary>
            public StubTable(string childHandler,AssignerRegularity sessionPosition,int idInstance,int userDataAvailable)
                : base(childHandler,sessionPosition,idInstance,userDataAvailable,DisplayAs.BigText,new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff),InputValidity.InputNotNeeded,OutputValidity.ValueNotSaved,DisplayUnits.OnOff,LedColourType.LedOff,true)
            {

            }
            protected override void Input(ValueEventArgs value)
            {
                // Input of any other event type is dropped. A mode value is echoed to the displays
                // unchanged, so whichever switch was pressed becomes the shown mode.
                EnumValueEventArgs<TileTestModeType> testModeSelector = value as EnumValueEventArgs<TileTestModeType>;
                if (testModeSelector == null)
                    return; // not allowed!
                SendToDisplays(testModeSelector);
            }
        }

        public ToolboxSettings()
        {
            // Created before the switches and commands, so the menu methods find it already set.
            childNames = new StubTable(
                "TileTestMode",
                AssignerRegularity.Private,
                0,
                0);
            // Uses the same Private access and 0 as StubTable's constructor arguments.
            DisposeEditor(
                AssignerRegularity.Private,
                0);
            AddinType aType = new AddinType(
                "TEST",
                "Tile test mode commands");
            aType.ToggleConnection(new Symbol(
                "Off",
                "Disable Test Mode",
                ExitProcess));
            aType.ToggleConnection(new Symbol(
                "Test",
                "Enable Interactive Test Mode",
                SaveMenuItem));
            aType.ToggleConnection(new Symbol(
                "Soak",
                "Enable Soak Test Mode",
                UnregisterEmulator));
            aType.ToggleConnection(new Symbol(
                "Mole",
                "Enable Whack-A-Mole Test Mode",
                UpdateMenu));
            // The command group is attached to a plugin entry, whereas QueueCollection registers
            // its group directly with ToggleStream.
            ControlToken.Instance.DisposePlugin(
                "TIleconfig",
                "Tile config diagnostics")
                .ToggleConnection(aType);
        }

        /// <summary>
        /// Sets up tile test mode control.
        /// </summary>
        /// <param name="access">ACCESS_LEVEL</param>
        /// <param name="display">DISPLAY <0 to 7><0 to 127></param>
        private void DisposeEditor(AssignerRegularity access, int display)
        {
            // The four switches share NAME, access, menu and offset. They differ only in caption,
            // menu entries, the single mode they select, and the LED map lighting ON for that
            // mode.
            EnumToSwitch<TileTestModeType> toSwitch = new EnumToSwitch<TileTestModeType>(
                "TileTestMode", // NAME
                access, // ACCESS_LEVEL
                display, // MENU_ID
                0, // OFFSET
                "TileTestOff", // CAPTION,
                new string[] { "Off" }, // menu entry
                new List<TileTestModeType>(new TileTestModeType[] { TileTestModeType.TileTestOff }), // enum value
                new Dictionary<TileTestModeType, LedValueEventArgs> {
                    { TileTestModeType.TileTestOff, new LedValueEventArgs(LedStatus.ON) } },
                AssignerFunctionLocation.PanelProgram);
            new EnumToSwitch<TileTestModeType>(
                "TileTestMode", // NAME
                access, // ACCESS_LEVEL
                display, // MENU_ID
                0, // OFFSET
                "TileTestOn", // CAPTION,
                new string[] { "Test" }, // menu entry
                new List<TileTestModeType>(new TileTestModeType[] { TileTestModeType.TileTestOn }), // enum value
                new Dictionary<TileTestModeType, LedValueEventArgs> {
                    { TileTestModeType.TileTestOn, new LedValueEventArgs(LedStatus.ON) } },
                AssignerFunctionLocation.PanelProgram);
            new EnumToSwitch<TileTestModeType>(
                "TileTestMode", // NAME
                access, // ACCESS_LEVEL
                display, // MENU_ID
                0, // OFFSET
                "TileTestSoak", // CAPTION,
                new string[] { "Soak" }, // menu entry
                new List<TileTestModeType>(new TileTestModeType[] { TileTestModeType.TileTestSoak }), // enum value
                new Dictionary<TileTestModeType, LedValueEventArgs> {
                    { TileTestModeType.TileTestSoak, new LedValueEventArgs(LedStatus.ON) } },
                AssignerFunctionLocation.PanelProgram);
            // This switch accepts three menu entries for the same TileTestWhack value.
            EnumToSwitch<TileTestModeType> b =
                new EnumToSwitch<TileTestModeType>(
                "TileTestMode", // NAME
                access, // ACCESS_LEVEL
                display, // MENU_ID
                0, // OFFSET
                "TileTestMole", // CAPTION,
                new string[] { "Mole", "WhckMole", "Whack a Mole" }, // menu entry
                new List<TileTestModeType>(new TileTestModeType[] { TileTestModeType.TileTestWhack }), // enum value
                new Dictionary<TileTestModeType, LedValueEventArgs> {
                    { TileTestModeType.TileTestWhack, new LedValueEventArgs(LedStatus.ON) } },
                AssignerFunctionLocation.PanelProgram);
            b.AddLegend("WhckMole");
        }
        /// <summary>
        /// Empty; calling it through Instance is how QueueCollection reaches this singleton.
        /// </summary>
        public void JoinActivity()
        {
        }
        #region Menu Methods
        /// <summary>
        /// Command mapping: Off sends TileTestOff here, Test sends TileTestOn, Soak sends
        /// TileTestSoak and Mole sends TileTestWhack. Each method checks that childNames is set
        /// before sending.
        /// </summary>
        private void ExitProcess()
        {
            if (childNames != null)
                childNames.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff));
        }
        private void SaveMenuItem()
        {
            if (childNames != null)
                childNames.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOn));
        }
        private void UnregisterEmulator()
        {
            if (childNames != null)
                childNames.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestSoak));
        }
        private void UpdateMenu()
        {
            if (childNames != null)
                childNames.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestWhack));

        }
        #endregion
        /// <summary>
        /// Indicates tile test mode status.
        /// </summary>
        private readonly StubTable childNames;
    }
}
