/*
 * A port controller for secondary drivers that adds nothing to the base behaviour; only the driver
 * type accepted by its constructor differs.
 */
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    internal class BlacklightPortControllerSecondary: BlacklightPortControllerBase
    {
        public BlacklightPortControllerSecondary(SecondaryBlacklightPortDriver portDriver)
            : base(portDriver)
        {
        }
    }
}
