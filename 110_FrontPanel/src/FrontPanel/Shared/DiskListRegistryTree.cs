/*
 * Front-panel LED function that starts and stops a forced query for its own regularity and regular
 * when its tile switch is pressed. It stays disabled until the helper control, assigned by name to
 * "PathInUse" on the same path, shows its LED on. It registers itself with the
 * NetworkListRegistryTree singleton through AllocateEditorAndTestStream. A started query first
 * asks the singleton for a ShowMode for this regularity and then requests the query with
 * QueryMode.ForcedPh; a stop goes to the singleton's ProcessBuilder. The queryActive flag decides
 * whether a Normal press starts or stops.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class DiskListRegistryTree : DisableableAssignerFunction
    {
        /// <summary>
        /// Set by Input when it starts a query and cleared only by ProcessBuilder;
        /// CleanBitmapAndTestStream leaves it untouched.
        /// </summary>
        private bool queryActive;

        public DiskListRegistryTree(string name, AssignerRegularity regularity, int regular, int instance)
            : base(name, regularity, regular, instance, DisplayAs.Led, LedValueEventArgs.Off,
                  InputValidity.Valid, OutputValidity.Valid,
                  DisplayUnits.Invalid, LedColourType.Default)
        {
            SetInputValidity(InputValidity.Valid, true);
            SetOutputValidity(OutputValidity.Valid, true);
            SetBaseColour(LedColourType.DarkYellow, true);

            SetEnable(FunctionEnableState.OffNoPower);

            AutoEventAssignerControl autoControl = new AutoEventAssignerControl("QueryPHFunction_HelperCtrl", AssignerRegularity.HelperControl, 0, 0);
            autoControl.DisplayChanged += OnPathInUseChanged;

            Assigner.TheAssigner.AssignByName(autoControl, "PathInUse", regularity, regular, 0, AssignerFunctionLocation.Local);

            Singleton<NetworkListRegistryTree>.Instance.AllocateEditorAndTestStream(this);
        }

        private void OnPathInUseChanged(object sender, ValueEventArgs args)
        {
            if (!(args is LedValueEventArgs led))
            {
                return;
            }

            // LedStatus.On enables the function, and any other PathInUse LED status disables it
            // with OffNoPower.
            SetEnable(led.LedStatus == LedStatus.On ? FunctionEnableState.Enabled : FunctionEnableState.OffNoPower);
        }

        internal void ProcessBuilder()
        {
            queryActive = false;

            SendToDisplays(LedValueEventArgs.Off);
        }

        internal void CleanBitmapAndTestStream()
        {
            // Only fast-flashes the LED; the flag itself is set in Input when a query starts.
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
            // stops; Latch and any other value return without effect. For example, AlertMomentary
            // while a query is already active requests a new query again.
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

                // The ShowMode is looked up from this function's regularity on every start, before
                // the query is requested.
                ShowMode showMode = Singleton<NetworkListRegistryTree>.Instance.ProcessOutlineAndTestStream(Regularity);

                Singleton<NetworkListRegistryTree>.Instance.CleanBitmapAndTestStream(path, tileId, QueryMode.ForcedPh, showMode, true);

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
