/*
 * Controls a secondary Blacklight port: it adds nothing to the base functions and, once they are
 * created, tells the driver initialization is complete.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using UtilsLib;

    internal class SecondaryBlacklightPortController : BlacklightPortControllerBase
    {
        public SecondaryBlacklightPortController(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        public override void InitControl()
        {
            base.InitControl();
            BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
