/*
 * Front-panel LED function that starts and stops a query for its own regularity and regular when
 * its tile switch is pressed. The constructor leaves it disabled (OffNoPower) and creates a helper
 * control, assigned by name to "PathInUse" on the same path, whose LED drives the enable state. It
 * also hands itself to the NetworkListRegistryTree singleton. Input asks that singleton to start
 * or end a query. ProcessBuilder and CleanBitmapAndTestStream set the LED and the queryActive flag
 * that decides what a Normal press does.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class ActivityDictionaryRegistryTree : DisableableAssignerFunction
    {
        /// <summary>
        /// True from a query start until ProcessBuilder runs; a Normal press starts a query when it
        /// is false and ends one when it is true.
        /// </summary>
        private bool queryActive;

        public ActivityDictionaryRegistryTree(string name, AssignerRegularity regularity, int regular, int instance)
            : base(name, regularity, regular, instance, DisplayAs.Led, LedValueEventArgs.Off, 
                  InputValidity.Valid, OutputValidity.Valid,
                  DisplayUnits.Invalid, LedColourType.Default)
        {
            SetInputValidity(InputValidity.Valid, true);
            SetOutputValidity(OutputValidity.Valid, true);
            SetBaseColour(LedColourType.DarkYellow, true);

            SetEnable(FunctionEnableState.OffNoPower);

            AutoEventAssignerControl autoControl = new AutoEventAssignerControl("QueryFunction_HelperCtrl", AssignerRegularity.HelperControl, 0, 0);
            autoControl.DisplayChanged += OnPathInUseChanged;

            Assigner.TheAssigner.AssignByName(autoControl, "PathInUse", regularity, regular, 0, AssignerFunctionLocation.Local);

            Singleton<NetworkListRegistryTree>.Instance.QuoteIconAndTestStream(this);
        }

        private void OnPathInUseChanged(object sender, ValueEventArgs args)
        {
            if (!(args is LedValueEventArgs led))
            {
                return;
            }

            // The PathInUse LED gates the function: LedStatus.On enables it, and any other LED
            // status disables it with OffNoPower.
            SetEnable(led.LedStatus == LedStatus.On ? FunctionEnableState.Enabled : FunctionEnableState.OffNoPower);
        }

        internal void ProcessBuilder()
        {
            queryActive = false;

            // This is the only place the flag goes back to false, and it turns the LED off at the
            // same time.
            SendToDisplays(LedValueEventArgs.Off);
        }

        internal void CleanBitmapAndTestStream()
        {
            queryActive = true;

            // Marks a query as active and fast-flashes the LED.
            SendToDisplays(LedValueEventArgs.FastFlash);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is TileSwitchValueEventArgs switchArgs))
            {
                return;
            }

            bool startQuery;
            // Normal toggles on queryActive, AlertMomentary always starts and AlertLatch always
            // stops; Latch and any other value return without effect. For example, a Normal press
            // with queryActive false starts a query, and the next Normal press ends it.
            switch (switchArgs.SwitchValue)
            {
                case SwitchEventType.Normal:
                    startQuery = !queryActive;
                    break;

                case SwitchEventType.AlertMomentary:
                    startQuery = true;
                    break;
                case SwitchEventType.AlertLatch:
                    startQuery = false;
                    break;

                case SwitchEventType.Latch:
                default:
                    return;
            }

            if (startQuery)
            {
                int tileId = switchArgs.OriginatingTileInfo.TileId;

                RegularAndRegularity path = new RegularAndRegularity(Regularity, Regular);

                Singleton<NetworkListRegistryTree>.Instance.CleanBitmapAndTestStream(path, tileId);

                queryActive = true;
            }
            else if (queryActive)
            {
                // queryActive is not cleared here; that waits for ProcessBuilder, and with no
                // active query a stop request does nothing.
                Singleton<NetworkListRegistryTree>.Instance.ProcessBuilder();
            }
        }
    }
}
