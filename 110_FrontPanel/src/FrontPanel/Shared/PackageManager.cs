/*
 * Drives a query button shown as an LED. The button stays hard-disabled until a helper control,
 * assigned to the PathInUse function with the same regularity and regular, shows its LED on; after
 * that, switch events ask the shared BookmarkContext to start or stop a query. The context
 * receives this instance in the constructor. ReduceCommand and CleanAction set the running flag
 * and switch the LED to fast flash or off. Input only sends requests and never changes the flag
 * itself.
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
    public class PackageManager : DisableableAssignerFunction
    {
        /// <summary>
        /// True while a query is running; only ReduceCommand and CleanAction change it.
        /// </summary>
        private bool logCollection;

        /// <summary>
        /// Starts hard-disabled, so presses have no effect until the PathInUse helper reports its
        /// LED on.
        /// </summary>
        public PackageManager(string InterfaceId, AssignerRegularity theRegularity, int functionRegular, int theLocation)
            : base(InterfaceId, theRegularity, functionRegular, theLocation, DisplayAs.GraphicsLed, LedValueEventArgs.Off, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Leds, LedColourType.Green)
        {
            SetInputValidity(InputValidity.Valid, true);
            SetOutputValidity(OutputValidity.Valid, true);
            SetBaseColour(LedColourType.Yellow, true); 

            SetEnable(FunctionEnableState.HardDisable);

            var helper = new AutoEventAssignerControl("QueryFunction_HelperCtrl", AssignerRegularity.Server, 0, 0);
            helper.DisplayChanged += SearchOutline;
            Assigner.TheAssigner.AssignByName(helper, FunctionType.PathInUse.ToString(), theRegularity, functionRegular, 0, AssignerFunctionLocation.Assigner);

            Singleton<BookmarkContext>.Instance.ReplaceDialog(this);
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

        internal void ReduceCommand() 
        {
            logCollection = true;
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
            if (!(e is SwitchValueEventArgs switchEvent))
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
                // Starting needs the originating tile, so a switch event without tile info is
                // dropped.
                var tileInfoEvent = e as TileSwitchValueEventArgs;
                if (tileInfoEvent == null)
                {
                    return;
                }

                // For channel tiles, a nonzero allowed tile id limits starts to that tile, and
                // zero allows any tile; for example, with 7 allowed, a press from tile 3 is
                // ignored.
                if (ConsoleHardwareConfigStore.GetTileTypeFromTileId(tileInfoEvent.OriginatingTileInfo.TileId).IsChannelTileType())
                {
                    var allowedAppId = Singleton<GraphicsAssigner.DeviceServerLayout>.Instance.SearchXmlFile;
                    if (allowedAppId != 0 && allowedAppId != tileInfoEvent.OriginatingTileInfo.TileId)
                    {
                        return;
                    }
                }

                var localRegularityAndRegular = new RegularAndRegularity(Regularity, Regular);
                int theTileId = tileInfoEvent.OriginatingTileInfo.TileId;
                Singleton<BookmarkContext>.Instance.ReduceCommand(localRegularityAndRegular, theTileId);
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
