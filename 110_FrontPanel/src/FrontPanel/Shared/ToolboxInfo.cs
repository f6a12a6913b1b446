/*
 * Drives a query button shown as an LED. The button stays hard-disabled until a helper control,
 * assigned to the PathInUse function with the same regularity and regular, shows its LED on; after
 * that, tile switch events start or stop a query through the shared BookmarkContext. The context
 * receives this instance through Navigate. A start asks the context for a ShowMode for this
 * regularity and passes it with the click query mode. Input marks the query as running,
 * CleanAction clears it and turns the LED off, and ReduceCommand only sets the LED to fast flash.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Component to control the start/stop of the query feature. This is the query button.
    /// </summary>
    public class ToolboxInfo : DisableableAssignerFunction
    {
        /// <summary>
        /// Set by Input after it asks the context to start a query and cleared by CleanAction;
        /// ReduceCommand leaves it unchanged.
        /// </summary>
        private bool logCollection;

        /// <summary>
        /// Starts hard-disabled, so presses have no effect until the PathInUse helper reports its
        /// LED on.
        /// </summary>
        public ToolboxInfo(string InterfaceId, AssignerRegularity theRegularity, int functionRegular, int theLocation)
            : base(InterfaceId, theRegularity, functionRegular, theLocation, DisplayAs.GraphicsLed, LedValueEventArgs.Off, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Leds, LedColourType.Green)
        {
            SetInputValidity(InputValidity.Valid, true);
            SetOutputValidity(OutputValidity.Valid, true);
            SetBaseColour(LedColourType.Yellow, true); 

            SetEnable(FunctionEnableState.HardDisable);

            var helper = new AutoEventAssignerControl("QueryPHFunction_HelperCtrl", AssignerRegularity.Server, 0, 0);
            helper.DisplayChanged += SearchOutline;
            Assigner.TheAssigner.AssignByName(helper, FunctionType.PathInUse.ToString(), theRegularity, functionRegular, 0, AssignerFunctionLocation.Assigner);

            Singleton<BookmarkContext>.Instance.Navigate(this);
        }

        /// <summary>
        /// Enables only on LED On; any other status, flashing included, hard-disables the button.
        /// </summary>
        private void SearchOutline(object sender, ValueEventArgs e)
        {
            if (!(e is LedValueEventArgs value))
            {
                return;
            }

            SetEnable(value.LedStatus == LedStatus.On ? FunctionEnableState.Enabled : FunctionEnableState.HardDisable);
        }

        internal void CleanAction()
        {
            logCollection = false;
            SendToDisplays(LedValueEventArgs.Off);            
        }

        /// <summary>
        /// Only the LED changes here; the running flag is set in Input.
        /// </summary>
        internal void ReduceCommand() 
        {
            SendToDisplays(LedValueEventArgs.FastFlash);
        }

        /// <summary>
        /// Receives input from the query button.
        /// Will start or stop the route (clear) query depending on the Switch event type, pressed
        /// or unpressed
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Only tile switch events are handled, so the originating tile id is always available
            // when starting.
            if (!(e is TileSwitchValueEventArgs switchEvent))
            {
                return;
            }

            // Pressed toggles, starting when idle and stopping when running. A release without
            // movement always starts, a release after movement always stops, and any other switch
            // value is ignored.
            bool firstSetting;
            switch (switchEvent.SwitchValue)
            {
                case SwitchEventType.Pressed:
                    firstSetting = !logCollection;
                    break;

                case SwitchEventType.UnpressedNeverMoved:
                    firstSetting = true;
                    break;

                case SwitchEventType.UnpressedAfterMove:
                    firstSetting = false;
                    break;

                default:
                    return;

            }

            if (firstSetting)
            {
                // For channel tiles, a nonzero allowed tile id limits starts to that tile, and
                // zero allows any tile; for example, with 7 allowed, a press from tile 3 is
                // ignored.
                if (ConsoleHardwareConfigStore.GetTileTypeFromTileId(switchEvent.OriginatingTileInfo.TileId).IsChannelTileType())
                {
                    int allowedAppId = Singleton<GraphicsAssigner.DeviceServerLayout>.Instance.SearchXmlFile;
                    if (allowedAppId != 0 && allowedAppId != switchEvent.OriginatingTileInfo.TileId)
                    {
                        return;
                    }
                }

                int theTileId = switchEvent.OriginatingTileInfo.TileId;
                var localRegularityAndRegular = new RegularAndRegularity(Regularity, Regular);

                // The mode is looked up for this function's regularity before the start request
                // that carries it.
                ShowMode thePath = Singleton<BookmarkContext>.Instance.DisableAction(Regularity);
                Singleton<BookmarkContext>.Instance.ReduceCommand(localRegularityAndRegular, theTileId, QueryMode.ClickQueryButton, thePath, true);
                // Set only after the start request returns, so starts rejected by the tile check
                // leave the flag false.
                logCollection = true;
            }
            else
            {
                if (!logCollection)
                {
                    // Nothing to do
                    return;
                }
                Singleton<BookmarkContext>.Instance.CleanAction();
            }
        }
    }
}
