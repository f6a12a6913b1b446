using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Looks after the Screen Follow Select || LED for a particular panel
    /// </summary>
    public class LineFactoryRegistryTree : AssignerFunction
    {
        #region Embedded
        /// <summary>
        /// This control sends tile input on to the tile bank function. It is also the only route by
        /// which Input reaches the tile controller.
        /// </summary>
        private readonly AutoEventAssignerControl tileControl;
        #endregion Embedded

        #region Fields
        /// <summary>Is the LED on at the moment?</summary>
        private bool isLedOn;
        /// <summary>The panel control that we're going to be attached to</summary>
        private readonly int panelId;
        /// <summary>Layer selection</summary>
        private readonly CommandStreamRegistryTree layerSelection;
        #endregion Fields


        #region Constructor
        /// <summary>
        ///     Constructor which gets us started listening for Screen Follow Select events
        ///     on our Tile bank's Tile 0
        /// </summary>
        /// <param name="groupId">Group id of our panel</param>
        /// <param name="panelId">Panel id (such as 1) and hence where we'll
        /// get our Screen Follow Select button information from
        /// </param>
        /// <param name="layerSelection">Layer selection</param>
        public LineFactoryRegistryTree(
            int groupId, int panelId, CommandStreamRegistryTree layerSelection)
            : base("PathSelectToScreenSelect", AssignerRegularity.Sources,
            groupId, 0, DisplayAs.LabelledLED
            )
        {
            // Listen for the Screen Follow Select button input from our tile control
            NetworkFunctionId tileBankFunction = new NetworkFunctionId(
               "ActualTileBankToScreen", AssignerRegularity.Sources,
                groupId, 0, AssignerFunctionLocation.Lhc
           );

            // The tile control uses group 0 and reference 0 whatever group this panel belongs to.
            tileControl = new AutoEventAssignerControl(
                "ActualTileBankToScreenTileCtrl", AssignerRegularity.LabelledLED,
                0, 0
                );

            // The tile control has to be assigned before any input can arrive, because Input calls
            // Send on it.
            Assigner.TheAssigner.AssignById(tileControl, tileBankFunction, tileBankFunction.Location);

            // Listen for the Screen Follow Select LED from ScreenFollowSelect to check
            // the state of the LED

            // for the led on tile 0
            NetworkFunctionId screenFollowFunction = new NetworkFunctionId(
               "ScreenFollowSelectMode", AssignerRegularity.ScreenFollow,
                0, 0,AssignerFunctionLocation.ScreenFollow
            );

            // No field holds this control. Its DisplayChanged subscription is the only thing
            // keeping isLedOn up to date.
            var screenFollowControl = new AutoEventAssignerControl(
                "ScreenFollowSelectButtonCtrl",
                AssignerRegularity.LabelledLED, 0, 0
                );

            // The handler is subscribed before the control is assigned, so a display update sent
            // during assignment still updates isLedOn.
            screenFollowControl.DisplayChanged += OnScreenFollowSelectDisplayChanged;

            Assigner.TheAssigner.AssignById(screenFollowControl, screenFollowFunction, screenFollowFunction.Location);

            // The panel id and layer selection are set only after both assignments. If Input runs
            // during the constructor, layerSelection is still null at that point.
            this.panelId = panelId;
            this.layerSelection = layerSelection;
        }
        #endregion Constructor

        #region Private Event Handlers
        /// <summary>
        /// Any LED status other than Off, such as a flashing state, counts as on.
        /// </summary>
        private void OnScreenFollowSelectDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledArgs = e as LedValueEventArgs;

            if (ledArgs == null)
            {
                // Ignore
                return;
            }

            // Remember if the led is on or not
            isLedOn = ledArgs.LedStatus != LedStatus.Off;
        }

        protected override void Input(ValueEventArgs e)
        {
            TileSwitchValueEventArgs tileSwitchArgs = e as TileSwitchValueEventArgs;
            // Input is dropped when it is not tile input, when the LED is off, or when the layer
            // selection flag is set. Only then is the tile id checked.
            if (tileSwitchArgs == null || isLedOn == false || layerSelection.nodeHeaderAndchildUrl)
            {
                return;
            }

            // .................ScreenFollow Select is ON.............

            // If this input is from our tile control, and coming from
            // the Bank/Tile we care about, tell the Tile Controller
            // we want to be useful.

            if (tileSwitchArgs.OriginatingTileInfo.TileId == panelId)
            {
                // The original event arguments are forwarded unchanged.
                tileControl.Send(e);
            }
        }
        #endregion Private Event Handlers

    }
}
