using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Favourite-view button. It flashes while the selected view equals this button's name, and any
    /// input selects that view.
    /// </summary>
    public class ProcessHelper : AssignerFunction
    {
        private string parentVersion;
        private AutoEventAssignerControl currentQuery;

        public ProcessHelper(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable, string containerInstance)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.Kpad, null, InputValidity.SingleChannel,
                   OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {
            this.parentVersion = containerInstance;
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            ((EventAssignerControl)this.currentQuery).DisplayChanged += this.HideOptions;
            Assigner.TheAssigner.AssignByName(this.currentQuery, "SelectedSSFavoriteView", idInstance, sessionPosition, userDataAvailable, AssignerFunctionLocation.StartPosition5);
        }

        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            // A non-text value makes this cast throw.
            LedStatus leds = ((TextValueEventArgs)sessionPosition).TxtValue == this.parentVersion ? LedStatus.Flashing : LedStatus.ON;
            this.SendToDisplays(new LedValueEventArgs(leds, LedColourType.None, LedColourType.None));
        }

        /// <summary>
        /// Sends the name on every kind of input, including releases, and does not filter the event
        /// type.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            ((AssignableControl)this.currentQuery).Send(new TextValueEventArgs(this.parentVersion));
        }
    }
}
