/*
 * Compares the text displayed by a per-console helper assigned to "SelectedSSFavoriteView" against
 * a fixed string given at construction. The LED flashes when they match and is steady otherwise.
 * Any input sends the fixed string to the helper, so pressing this control selects it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ProcessHelper : AssignerFunction
    {
        private string parentVersion;
        private AutoEventAssignerControl currentQuery;

        public ProcessHelper(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable, string containerInstance)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.DisplayAsReal, null, InputValidity.InputValid,
                   OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            this.parentVersion = containerInstance;
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            ((EventAssignerControl)this.currentQuery).DisplayChanged += this.HideOptions;
            // The parameters are reordered here: the regularity goes first, then sessionPosition,
            // matching the base constructor's order.
            Assigner.TheAssigner.AssignByName(this.currentQuery, "SelectedSSFavoriteView", idInstance, sessionPosition, userDataAvailable, AssignerFunctionLocation.Here);
        }

        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            // Uses ordinal string ==, which is case-sensitive. The cast requires text values.
            LedStatus leds = ((TextValueEventArgs)sessionPosition).TxtValue == this.parentVersion ? LedStatus.Flash : LedStatus.On;
            this.SendToDisplays(LedValueEventArgs.Create(leds, LedColourType.NotSet, LedColourType.NotSet));
        }

        /// <summary>
        /// Every input, of any value type, sends the same fixed text. The input's own value is not
        /// read.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            ((AssignableControl)this.currentQuery).Send(new TextValueEventArgs(this.parentVersion));
        }
    }
}
