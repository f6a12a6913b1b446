/*
 * Controller for a secondary port that runs only the shared base setup and then signals
 * init-complete to the driver.
 */
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
  internal class SecondaryBlacklightPortController : BlacklightPortController
  {
    public SecondaryBlacklightPortController(SecondaryBlacklightPortDriver driver)
        : base(driver)
    {
    }

    public override void InitControl()
    {
      base.InitControl();
      Driver.HandleInitControlComplete();
    }
  }
}
