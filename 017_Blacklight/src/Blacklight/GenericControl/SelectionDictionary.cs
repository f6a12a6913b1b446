/*
 * Controller for a secondary port driver. It adds nothing to base initialisation except signalling
 * the driver once InitControl has finished.
 */
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    class SelectionDictionary : ControlManager
    {
        public SelectionDictionary(SecondaryBlacklightPortDriver driver)
            : base(driver)
        {
        }
        public override void InitControl()
        {
            base.InitControl();
            Device.HandleInitControlComplete();
        }
    }
}
