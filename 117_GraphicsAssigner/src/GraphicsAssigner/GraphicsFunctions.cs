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
        /// Input is marked invalid and all input is ignored, so this tile only displays the layer
        /// name.
        /// </summary>
        public ActivityOptions(int tile):base("LayerCue", AssignerRegularity.GpoBoxMisc, tile, 0, DisplayAs.LayerName, null, InputValidity.Invalid)
        {

        }
        protected override void Input(ValueEventArgs e)
        {
            // Not interested in any Input values
        }

    }

    public class DialogResolver : AssignerFunction
    {
        public DialogResolver(int tile) : base("AssignBankToTile", AssignerRegularity.GpoBoxMisc, tile, 0, DisplayAs.BankNameMultiLine, null, InputValidity.Invalid)
        {

        }
        protected override void Input(ValueEventArgs e)
        {
            // Not interested in any input
        }
    }

    public class BuilderDesigner : AssignerFunction
    {
        public BuilderDesigner(int screen) : base("AssignBankToScreen", AssignerRegularity.TileScreen, 0, screen, DisplayAs.BankNameMultiLine)
        {

        }
        protected override void Input(ValueEventArgs e)
        {
            // we want the Layer Name and index from the screen position data so show it:
            LayerPositionValueEventArgs posData = e as LayerPositionValueEventArgs;
            if (null != posData)
            {
                this.SendToDisplays(new LayerPositionValueEventArgs(posData.LayerName, posData.LayerIndex));
            }
        }
    }

    public class MemoryService : AssignerFunction
    {
        private readonly AutoEventAssignerControl m_actualTiles;
        private bool m_isBankToScreenActive;
        /// <summary>
        /// Holds the screen argument, and is compared against the originating tile id of a switch.
        /// </summary>
        private readonly int k_tile;
        private readonly MethodSettings k_storageFormat;

        public MemoryService(int tile, int screen, MethodSettings configFile) : base("PathSelectToScreenSelect", AssignerRegularity.GpoBoxMisc, tile, 0, DisplayAs.BankNameMultiLine)
        {
            NetworkFunctionId actualTilebankToScreen = new NetworkFunctionId("ActualTileBankToScreen", AssignerRegularity.GpoBoxMisc, tile);
            m_actualTiles = new AutoEventAssignerControl("ActualTileBankToScreenTileCtrl", AssignerRegularity.NoFunction);
            Assigner.TheAssigner.AssignById(m_actualTiles, actualTilebankToScreen);

            NetworkFunctionId screenFollowSelectFunctionId = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.TileScreen, 0, 0, AssignerFunctionLocation.Screen);
            AutoEventAssignerControl screenFollowSelectMode = new AutoEventAssignerControl("ScreenFollowSelectButtonCtrl", AssignerRegularity.NoFunction);
            screenFollowSelectMode.DisplayChanged += new EventHandler<ValueEventArgs>(OnFollowSelectMode);
            Assigner.TheAssigner.AssignById(screenFollowSelectMode, screenFollowSelectFunctionId);

            // The screen number, not the tile, is what incoming tile switches are matched against.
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
            // Follows only tile switches, only while follow-select is on and ReduceStore is off.
            if (null == tile || !m_isBankToScreenActive || k_storageFormat.ReduceStore)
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

    public class File : AssignerFunction
    {
        private readonly AutoEventAssignerControl m_bankToScreen;
        private readonly CommandManager m_commandManager;
        private readonly AutoEventAssignerControl m_screenButtonLight;

        public File(int screen, CommandManager commandManager) : base("ActualTileBankToScreen", AssignerRegularity.GpoBoxMisc, screen, 0, DisplayAs.BankNameMultiLine)
        {
            m_bankToScreen = new AutoEventAssignerControl("BankToScreenctrl", AssignerRegularity.NoFunction);
            m_bankToScreen.PrepareChanged += new EventHandler<PrepareEventArgs>(OnBankPrepare);
            m_bankToScreen.DisplayChanged += new EventHandler<ValueEventArgs>(OnBankState);
            Assigner.TheAssigner.AssignByName(m_bankToScreen, "BankToScreen", AssignerRegularity.GpoBoxMisc, screen);

            NetworkFunctionId screenFollowSelectFunctionId = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.TileScreen, 0, 0, AssignerFunctionLocation.Screen);
            m_screenButtonLight = new AutoEventAssignerControl("ScreenButtonLightCtrl", AssignerRegularity.NoFunction);
            m_screenButtonLight.DisplayChanged += new EventHandler<ValueEventArgs>(OnFollowSelectMode);
            Assigner.TheAssigner.AssignById(m_screenButtonLight, screenFollowSelectFunctionId);

            m_commandManager = commandManager;
        }

        private void OnBankPrepare(object sender, PrepareEventArgs e)
        {
            // The bank function's prepare state is taken over as this function's own, so validity
            // follows BankToScreen.
            PrepareData = e;
            PrepareAgain();
        }

        private void OnBankState(object sender, ValueEventArgs e)
        {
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

            // Runs once per press cycle, on release only, after the bank has already seen the
            // event.
            m_commandManager.ReduceCondition();
        }

        private void OnFollowSelectMode(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ev = e as LedValueEventArgs;
            if (null == ev)
            {
                return;
            }

            // Violet shows follow-select on, Green shows it off.
            SetBaseColour(ev.LedStatus == LedStatus.On ? LedColourType.Violet : LedColourType.Green, true);
        }
    }
}
