using PRIRORA.AssignerLib;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>An embedded view model for bus pages</summary>
    public class BusPageViewModel : PageNavigationViewModel
    {
        /// <summary>Creates a BusPageViewModel</summary>
        public BusPageViewModel(AttachedCommandBehavior.SimpleCommand selectCmd) : base(selectCmd)
        {
        }

        /// <summary>Used when the tablet front panel touchscreen is pressed: selects the bus page</summary>
        public void TabletInvokeCall()
        {
            // Lets a touchscreen press use the same path as a bound button, respecting CanExecute.
            if (SelectCommand.CanExecute(null))
                SelectCommand.Execute(null);
        }
    }
}
