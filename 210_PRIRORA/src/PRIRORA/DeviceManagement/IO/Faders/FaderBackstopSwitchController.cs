using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.IO.Faders
{
    /// <summary>
    /// Carries one fader's touch state to its assigner control and passes backstop enable and notch
    /// settings through to the tile for that fader index.
    /// </summary>
    public class FaderBackstopSwitchController: TileInput
    {
        FaderBackstopAssignerControl assignerControl;
        readonly IControlsFaderBackstopPfl tile;
        readonly int faderIndex;

        bool faderTouched;

        public FaderBackstopSwitchController(IControlsFaderBackstopPfl tile, int faderIndex)
        {
            this.tile = tile;
            this.faderIndex = faderIndex;
        }

        public bool FaderTouched
        {
            get { return faderTouched; }
            private set { faderTouched = value; }
        }

        public void SetFaderBackstopAssignerControl(FaderBackstopAssignerControl control)
        {
            assignerControl = control;
        }

        /// <summary>
        /// The state is stored before the control is told, so the control reads the new
        /// FaderTouched. With no control set, the state is only stored.
        /// </summary>
        public void HandleFaderTouchEvent(bool faderTouched)
        {
            FaderTouched = faderTouched;
            assignerControl?.HandleFaderTouchStateChanged();
        }

        public void SetFaderBackstopSwitchEnable(bool enable)
        {
            // Note explicitly not checking duplicate values here - this is the micro conbtroller FW job.
            tile.SetFaderBackstopPflEnable(faderIndex, enable);
        }

        public void SetFaderBackstopSwitchNotchPosition(int position)
        {
            // Note explicitly not checking duplicate values here - this is the micro conbtroller FW job.
            tile.SetFaderBackstopPflNotchPosition(faderIndex, position);
        }
    }
}
