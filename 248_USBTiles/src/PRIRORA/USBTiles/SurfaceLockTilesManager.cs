/*
 * Ties the per-console surface lock function to the tile hardware. On construction it creates an
 * event control, subscribes to its display changes and assigns it to the front-panel lock-mode
 * function. Each boolean value then locks the tiles when true and unlocks them when false; any
 * other value type is logged as a warning and ignored.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using FunctionLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Listens for latching userSwitch events to lock/unlock surface controls.
    /// </summary>
    public class SurfaceLockTilesManager
    {
        readonly EventAssignerControl assignerControl;

        public SurfaceLockTilesManager()
        {
            assignerControl = new EventAssignerControl("ControlSurfaceLockState", AssignerRegularity.PerConsole, 0, 0);
            // The handler is attached before the assignment, so it is already in place for any
            // value the assigner delivers from then on.
            assignerControl.DisplayChanged += CheckComponent;
            Assigner.TheAssigner.AssignById(assignerControl, new NetworkFunctionId("TileSurfaceLockMode", AssignerRegularity.PerConsole,
                0, 0, FunctionLocation.FrontPanel));
        }
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource(nameof(SurfaceLockTilesManager), SourceLevels.Information);

        private void CheckComponent(object sender, ValueEventArgs e)
        {
            var ev = e as BoolValueEventArgs;
            // A non-boolean value leaves the lock state untouched.
            if (ev == null)
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"Surface lock received unexpected arg type: {e}");
                return;
            }

            if (ev.BoolValue)
            {
                Logger.TraceEvent(TraceEventType.Information, 0, "Locking surface");
                PriroraDeviceManager.Instance.LockTiles();
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Information, 0, "Unlocking surface");
                PriroraDeviceManager.Instance.UnlockTiles();
            }
        }
    }
}
