/*
 * Controller for a secondary port driver. It adds nothing to the shared MemoryOptions setup except
 * telling the driver that initialisation is complete once the base InitControl has run.
 */
using Blacklight.GenericControl;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    internal class CommandConverter : MemoryOptions
    {
        public CommandConverter(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        public override void InitControl()
        {
            // This is important!
            base.InitControl();

            MatrixController.HandleInitControlComplete();
        }
    }
}
