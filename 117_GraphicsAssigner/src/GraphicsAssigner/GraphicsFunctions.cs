/*
 * Provides tile and screen functions for the graphics assigner that route bank-to-screen
 * selections. The first two functions ignore input, and AssignBankToScreenFunction shows only the
 * layer position it receives. PathSelectToScreenSelectFunction forwards tile-switch events to the
 * ActualTileBankToScreen function on its tile. ActualTileBankToScreenFunction passes its input on
 * to BankToScreen, mirrors that function's prepare and display state, and acts when a switch is
 * released. Both of these classes watch the console-wide ScreenFollowSelectMode LED: one uses it
 * as a gate, the other to set its colour.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    public class ActivityOptions : AssignerFunction
    {
        /// <summary>
        /// Registered per bay with index 0 and InputValidity.InputInvalid, so it only exists as a
        /// named display target; any input that reaches it is discarded.
        /// </summary>
        public ActivityOptions(int tile):base("LayerCue", AssignerRegularity.PerBay, tile, 0, DisplayAs.DisplayAsString, null, InputValidity.InputInvalid)
        {

        }
        protected override void Input(ValueEventArgs e)
        {
            // Not interested in any Input values
        }

    }

    public class AssignBankToTileFunction : AssignerFunction
    {
        public AssignBankToTileFunction(int tile) : base("AssignBankToTile", AssignerRegularity.PerBay, tile, 0, DisplayAs.DisplayAsLayerPosition, null, InputValidity.InputInvalid)
        {

        }
        protected override void Input(ValueEventArgs e)
        {
            // Not interested in any input
        }
    }

    public class AssignBankToScreenFunction : AssignerFunction
    {
        /// <summary>
        /// Registered per console with tile 0 and the screen number as the index, so each screen
        /// gets one instance shared across all bays.
        /// </summary>
        public AssignBankToScreenFunction(int screen) : base("AssignBankToScreen", AssignerRegularity.PerConsole, 0, screen, DisplayAs.DisplayAsLayerPosition)
        {
            ChannelViewNumber = screen;
        }

        /// <summary>
        /// The channel view this function shows the bank on.
        /// </summary>
        public int ChannelViewNumber { get; private set; }
        protected override void Input(ValueEventArgs e)
        {
            // we want the Layer Name and index from the screen position data so show it:
            LayerPositionValueEventArgs posData = e as LayerPositionValueEventArgs;
            if (null != posData)
            {
                // Only the layer name and index are copied into fresh event data, so no other
                // fields of the incoming event reach the displays; any other event type shows
                // nothing.
                this.SendToDisplays(new LayerPositionValueEventArgs(posData.LayerName, posData.LayerIndex));
            }
        }
    }

    public class PathSelectToScreenSelectFunction : AssignerFunction
    {
        private readonly AutoEventAssignerControl m_actualTiles;
        /// <summary>
        /// Starts false, so nothing is forwarded until the first ScreenFollowSelectMode LED update
        /// arrives.
        /// </summary>
        private bool m_isBankToScreenActive;
        private readonly int k_tile;
        private readonly SelectionFunction k_storageFormat;

        public PathSelectToScreenSelectFunction(int tile, int screen, SelectionFunction configFile) : base("PathSelectToScreenSelect", AssignerRegularity.PerBay, tile, 0, DisplayAs.DisplayAsLayerPosition)
        {
            NetworkFunctionId actualTilebankToScreen = new NetworkFunctionId("ActualTileBankToScreen", AssignerRegularity.PerBay, tile, 0, AssignerFunctionLocation.Here);
            m_actualTiles = new AutoEventAssignerControl("ActualTileBankToScreenTileCtrl", AssignerRegularity.PerAutomatic);
            // Binds the helper control to the ActualTileBankToScreen function with the same PerBay
            // index on this node, which is where Input forwards accepted events.
            Assigner.TheAssigner.AssignById(m_actualTiles, actualTilebankToScreen);

            NetworkFunctionId screenFollowSelectFunctionId = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AutoEventAssignerControl screenFollowSelectMode = new AutoEventAssignerControl("ScreenFollowSelectButtonCtrl", AssignerRegularity.PerAutomatic);
            screenFollowSelectMode.DisplayChanged += new EventHandler<ValueEventArgs>(OnFollowSelectMode);
            // The handler is attached before assignment so the first LED state sent on assignment
            // is not missed.
            Assigner.TheAssigner.AssignById(screenFollowSelectMode, screenFollowSelectFunctionId);

            // The screen argument, not the tile, is stored here, and incoming events are matched
            // against it.
            k_tile = screen;
            k_storageFormat = configFile;
        }

        private void OnFollowSelectMode(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ev = e as LedValueEventArgs;
            if (null == ev)
            {
                return;
            }

            // This value is INVERTED in the MCS
            m_isBankToScreenActive = ev.LedStatus != LedStatus.Off;
        }

        protected override void Input(ValueEventArgs e)
        {
            var tile = e as TileSwitchValueEventArgs;
            // Events are dropped unless all three hold: the event is a tile switch, follow-select
            // is active, and the SelectionFunction passed in is not selected.
            if (null == tile || !m_isBankToScreenActive || k_storageFormat.Selected)
            {
                return;
            }

            // The Actual Tile has been selected so follow it
            if (tile.OriginatingTileInfo.TileId == k_tile)
            {
                // This is the tile function whose InputValue has been selected, so follow on select
                m_actualTiles.Send(e);
            }
        }
    }

    public class ActualTileBankToScreenFunction : AssignerFunction
    {
        private readonly AutoEventAssignerControl m_bankToScreen;
        private readonly LayerManager m_commandManager;
        private readonly AutoEventAssignerControl m_screenButtonLight;

        public ActualTileBankToScreenFunction(int screen, LayerManager commandManager) : base("ActualTileBankToScreen", AssignerRegularity.PerBay, screen, 0, DisplayAs.DisplayAsLayerPosition)
        {
            m_bankToScreen = new AutoEventAssignerControl("BankToScreenctrl", AssignerRegularity.PerAutomatic);
            m_bankToScreen.PrepareChanged += new EventHandler<PrepareEventArgs>(OnBankPrepare);
            m_bankToScreen.DisplayChanged += new EventHandler<ValueEventArgs>(OnBankState);
            Assigner.TheAssigner.AssignByName(m_bankToScreen, "BankToScreen", AssignerRegularity.PerBay, screen, 0, AssignerFunctionLocation.Here);

            NetworkFunctionId screenFollowSelectFunctionId = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            m_screenButtonLight = new AutoEventAssignerControl("ScreenButtonLightCtrl", AssignerRegularity.PerAutomatic);
            m_screenButtonLight.DisplayChanged += new EventHandler<ValueEventArgs>(OnFollowSelectMode);
            Assigner.TheAssigner.AssignById(m_screenButtonLight, screenFollowSelectFunctionId);

            m_commandManager = commandManager;
        }

        private void OnBankPrepare(object sender, PrepareEventArgs e)
        {
            // Adopts BankToScreen's prepare data so that this function's validity follows the
            // target's whenever the target is prepared or disconnected.
            PrepareData = e;
            PrepareAgain();
        }

        private void OnBankState(object sender, ValueEventArgs e)
        {
            // Target state is echoed unchanged, so this tile shows whatever BankToScreen displays.
            SendToDisplays(e);
        }

        protected override void Input(ValueEventArgs e)
        {
            // The main input is passed on to the bank to screen function
            m_bankToScreen.Send(e);

            SwitchValueEventArgs ev = e as SwitchValueEventArgs;
            if (null == ev || ev.SwitchValue != SwitchEventType.Release)
            {
                return;	// Ignore extraneous events and Press
            }

            m_commandManager.ViewTeltanex();
        }

        private void OnFollowSelectMode(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ev = e as LedValueEventArgs;
            if (null == ev)
            {
                return;
            }

            // Purple only when the LED is On. Off and any flashing status give Green, and the base
            // colour is set with its second argument as true.
            SetBaseColour(ev.LedStatus == LedStatus.On ? LedColourType.Purple : LedColourType.Green, true);
        }
    }
}
