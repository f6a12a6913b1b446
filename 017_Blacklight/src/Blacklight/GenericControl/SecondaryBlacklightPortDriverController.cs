/*
 * Controller for a secondary Blacklight port driver: it adds no functions of its own, and only
 * runs the base InitControl before telling the driver that control initialisation is complete.
 */
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Controller presenting a secondary BlacklightPortDriver.
    /// </summary>
    internal class SecondaryBlacklightPortDriverController : BlacklightPortDriverController
    {
        public SecondaryBlacklightPortDriverController(SecondaryBlacklightPortDriver secondaryBlacklightPortDriver)
            : base(secondaryBlacklightPortDriver)
        {
        }

        public override void InitControl()
        {
            base.InitControl();
            BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
