/*
 * Drives an RGB LED by passing every prepare and display event straight to an
 * RgbLedAssignerOutputHandler built with the given flags, which default to none.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public class RgbLedAssignerControl : AssignerControl
    {
        private readonly RgbLedAssignerOutputHandler m_handler;

        public RgbLedAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            RgbLed rgbLed, RgbLedAssignerOutputHandler.Flags flags = 0)
            : base(name, regularity, regular, index)
        {
            // The handler is always created, so Prepare and Display need no null check, unlike the
            // optional LED in EncoderPositionAssignerControl.
            m_handler = new RgbLedAssignerOutputHandler(rgbLed, flags);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            m_handler.HandlePrepare(e);
        }

        public override void Display(ValueEventArgs e)
        {
            m_handler.HandleDisplay(e);
        }
    }
}
