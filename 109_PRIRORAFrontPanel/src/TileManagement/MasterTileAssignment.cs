/*
 * Binds the master tile. The constructor builds static group assigners for the tile, mute-user and
 * fader-setup controls, two multiple-path selector assigners for the master and focus faders, and
 * a keypad assigner; all of them share one model-based disabler built from the models passed in.
 * CreateKeypadFunctions runs before the keypad assigner is built. It creates one function per key
 * and a helper function bound to an auto-event control. A key press sends the key's text to the
 * helper, the helper's display change raises the control's DisplayChanged event, and the handler
 * passes that text to the keyboard window. DoAssignment pushes the current test mode into all
 * seven group assigners.
 */
using System.Collections.Generic;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// Master Tile(s) Assignment Control 
    /// Handles the master faders, focus faders, mute user controls and the keypad
    /// </summary>
    class MasterTileAssignment : ControlSurfaceInfo.TileAssignment
    {
        #region assigners
        /// <summary>
        /// All seven are assigned once in the constructor; DoAssignment checks each for null before
        /// using it.
        /// </summary>
        private readonly TileKeypadGroupAssigner m_keypad;
        private readonly TileStaticGroupAssigner m_masterTile;
        private readonly TileStaticGroupAssigner m_muteUser;
        private readonly TileStaticGroupAssigner m_masterFaderSetup;
        private readonly TileMultiplePathSelectorGroupAssigner m_masterFader;
        private readonly TileStaticGroupAssigner m_focusFaderSetup;
        private readonly TileMultiplePathSelectorGroupAssigner m_focusFader;
        #endregion

        #region constructor
        /// <summary>
        /// enableOnModels is an empty array when no models are passed. Every group assigner
        /// receives the same disabler built from it.
        /// </summary>
        public MasterTileAssignment(int tileId, params Model[] enableOnModels)
            : base(tileId)
        {
            // A single instance is shared, so every group on this tile is enabled or disabled by
            // the same model rule.
            var systemModelAssignerDisabler = new SystemModelGroupAssignerDisabler(enableOnModels);
            // Tile-wide controls, functions and test functions, all console-wide at index 0.
            m_masterTile = new TileStaticGroupAssigner(
                "MasterTileControls", AssignerRegularity.PerConsole, 0,0,
                "MasterTileFunctions", AssignerRegularity.PerConsole,0,0 ,
                "MasterTileTestFunctions", AssignerRegularity.PerConsole,0,0, systemModelAssignerDisabler);
            
            // Mute-user controls, with their own normal and test function groups.
            m_muteUser = new TileStaticGroupAssigner(
                "MasterTile.MuteUserControls", AssignerRegularity.PerConsole, 0, 0,
                "MasterTile.MuteUserFunctions", AssignerRegularity.PerConsole, 0,0,
                "MasterTile.MuteUserTestFunctions", AssignerRegularity.PerConsole,0,0, systemModelAssignerDisabler);

            // Setup controls for the master fader, with their own normal and test function groups.
            m_masterFaderSetup = new TileStaticGroupAssigner(
                "MasterTile.MasterFaderSetupControls", AssignerRegularity.PerConsole, 0,0,
                "MasterTile.MasterFaderSetupFunctions", AssignerRegularity.PerConsole, 0,0,
                "MasterTile.MasterFaderSetupTestFunctions", AssignerRegularity.PerConsole,0,0, systemModelAssignerDisabler);

            // master fader (with tile setup push switch) to select tiles to show the faders on
            m_masterFader = new TileMultiplePathSelectorGroupAssigner(
                "MasterTile.MasterFaderControls",
                AssignerRegularity.PerConsole,
                0,
                0,
                "MasterTile.FaderFunctions", "MasterTile.MasterFaderTestFunctions", AssignerRegularity.PerConsole,0,
                false,
                new NetworkFunctionId("MasterSelectedPath",AssignerRegularity.PerConsole,0,0,AssignerFunctionLocation.ControlSurface),
                new NetworkFunctionId("MasterFaderPath",AssignerRegularity.PerConsole,0,0,AssignerFunctionLocation.ControlSurface),
                new NetworkFunctionId("SelectMasterFaderSetupModeOn",AssignerRegularity.PerConsole,0,0,AssignerFunctionLocation.ControlSurface),
                null,
                null,
                null,
                systemModelAssignerDisabler);

            // Setup controls for the focus fader, with their own normal and test function groups.
            m_focusFaderSetup = new TileStaticGroupAssigner(
                "MasterTile.FocusFaderSetupControls", AssignerRegularity.PerConsole, 0,0,
                "MasterTile.FocusFaderSetupFunctions", AssignerRegularity.PerConsole, 0,0,
                "MasterTile.FocusFaderSetupTestFunctions", AssignerRegularity.PerConsole,0,0, systemModelAssignerDisabler);
 
            // focus fader to assign tiles
            m_focusFader = new TileMultiplePathSelectorGroupAssigner(
                "MasterTile.FocusFaderControls", AssignerRegularity.PerConsole,0, 0,
                "MasterTile.FaderFunctions", "MasterTile.FocusFaderTestFunctions", AssignerRegularity.PerConsole,0,
                true,
                new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface),
                new NetworkFunctionId("FocusFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface),
                new NetworkFunctionId("SelectFocusFaderSetupModeOn", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface),
                null, 
                new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.PerConsole, 0, 0,AssignerFunctionLocation.Here), 
                Singleton<QueryManager>.Instance, 
                systemModelAssignerDisabler);

            // Creates the key functions and the keyboard helper before the keypad assigner is
            // constructed.
            CreateKeypadFunctions();
            // Gets the control group, the normal and test keypad function groups, and a user-keys
            // function group.
            m_keypad = new TileKeypadGroupAssigner(new ControlGroupId("MasterTile.KeypadControls", AssignerRegularity.PerConsole, 0, 0),
                new FunctionGroupId("MasterTile.KeypadFunctions", AssignerRegularity.PerConsole, 0, 0),
                new FunctionGroupId("MasterTile.KeypadTestFunctions", AssignerRegularity.PerConsole, 0, 0),
                new FunctionGroupId("MasterTile.UserKeysKeypadFunctions", AssignerRegularity.PerConsole, 0, 0), systemModelAssignerDisabler);
            
            // Runs after every field is set, so the first pass applies test mode to all seven
            // groups.
            DoAssignment();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Super specific function to capture outputs from keypad buttons, register common pulse for that key and send them to
        /// the keyboard window for external controls
        /// </summary>
        private void CreateKeypadFunctions()
        {
            // Every key function shares this single helper, so all key text passes through one
            // output.
            var helperFunction = new MasterTileKeypadToKeyboardHelperFunction("MasterTile.KeypadToKeyboardHelperFn");
            var helperControl = new AutoEventAssignerControl("MasterTile.KeypadToKeyboardHelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            // Subscribed before Assign, so any display update raised while binding already reaches
            // the handler.
            helperControl.DisplayChanged += TileKeypadHelperCtrl_DisplayChanged;
            Assigner.TheAssigner.Assign(helperControl, helperFunction);

            // The key functions are not kept in fields; each one is given the helper to forward
            // its text to.
            new MasterTileKeypadFunction("MasterTile.KeyOne", "1", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyTwo", "2", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyThree", "3", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyFour", "4", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyFive", "5", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeySix", "6", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeySeven", "7", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyEight", "8", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyNine", "9", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyZero", "0", helperFunction);
            new MasterTileKeypadFunction("MasterTile.KeyHash", "#", helperFunction);
            // Passing false means Enter's LED is never switched on or off on press or release;
            // only its text is forwarded.
            new MasterTileKeypadFunction("MasterTile.KeyEnter", "Enter", helperFunction, false);            
        }

        /// <summary>
        /// Only text values are forwarded to the keyboard window; any other value type is ignored.
        /// </summary>
        private static void TileKeypadHelperCtrl_DisplayChanged(object sender, ValueEventArgs valueEventArgs)
        {
            var value = valueEventArgs as TextValueEventArgs;
            if (value != null)
            {
                KeyboardWindow.Instance.ProcessDirectTextInput(value.TxtValue);
            }
        }
        #endregion private methods

        /// <summary>
        /// InTestMode is read once so all seven groups switch together.
        /// </summary>
        protected sealed override void DoAssignment()
        {
            var testMode = InTestMode;
            if (m_keypad != null) m_keypad.SetTestMode(testMode);
            if (m_masterTile != null) m_masterTile.SetTestMode(testMode);
            if (m_muteUser != null) m_muteUser.SetTestMode(testMode);
            if (m_masterFaderSetup != null) m_masterFaderSetup.SetTestMode(testMode);
            if (m_focusFaderSetup != null) m_focusFaderSetup.SetTestMode(testMode);
            if (m_focusFader != null) m_focusFader.SetTestMode(testMode);
            if (m_masterFader != null) m_masterFader.SetTestMode(testMode);
        }
    }

    /// <summary>
    /// One keypad key: on press it forwards its fixed text, and it can light its LED while the key
    /// is held.
    /// </summary>
    internal sealed class MasterTileKeypadFunction : AssignerFunction
    {
        #region private fields
        /// <summary>
        /// Whether the LED follows the key; when false, only the text is forwarded.
        /// </summary>
        private readonly bool m_switchOnWhilePressed;
        /// <summary>
        /// Built once from the key's text and resent on every press.
        /// </summary>
        private readonly TextValueEventArgs m_keyValue;
        private readonly MasterTileKeypadToKeyboardHelperFunction m_keyboardHelperFn;
        #endregion

        /// <summary>
        /// The LED starts off because SendToDisplays(Off) runs at construction;
        /// switchOnWhilePressed defaults to true.
        /// </summary>
        public MasterTileKeypadFunction(string name, string keyValue, MasterTileKeypadToKeyboardHelperFunction keyboardHelperFn, bool switchOnWhilePressed = true)
            : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off , InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_keyValue = new TextValueEventArgs(keyValue);
            m_keyboardHelperFn = keyboardHelperFn;
            m_switchOnWhilePressed = switchOnWhilePressed;
            SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// Input method, received from network inputs.
        /// Lights the key while pressed and passes the key value on to the keyboard helper function.
        /// </summary>
        /// <param name="e">The e.</param>
        protected sealed override void Input(ValueEventArgs e)
        {
            // Inputs that are not switch events are ignored.
            var switchValue = e as SwitchValueEventArgs;

            if (switchValue == null) return;

            // Press always forwards the text, whatever the LED flag is set to, and returns so the
            // release check below is skipped.
            if (switchValue.SwitchValue == SwitchEventType.Press)
            {
                if (m_switchOnWhilePressed) SendToDisplays(LedValueEventArgs.On);
                m_keyboardHelperFn.SendToDisplays(m_keyValue);
                return;
            }

            // Release turns the LED off only for keys that light it; other switch event types do
            // nothing.
            if (m_switchOnWhilePressed && switchValue.SwitchValue == SwitchEventType.Release)
            {
                SendToDisplays(LedValueEventArgs.Off);
            }
        }
    }

    /// <summary>
    /// This guy is basically the drop off point for keypad button presses
    /// </summary>
    class MasterTileKeypadToKeyboardHelperFunction : AssignerFunction
    {
        /// <summary>
        /// Starts with a null initial value. Its output changes only when a key function calls
        /// SendToDisplays on it.
        /// </summary>
        public MasterTileKeypadToKeyboardHelperFunction(string name)
            : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            
        }
        /// <summary>
        /// Network input is ignored, so only key presses drive this function's output.
        /// </summary>
        protected sealed override void Input(ValueEventArgs e)
        {
            // do nothing
        }
    }
}
