/*
 * Forwards switch input to a second helper control whose assignment follows a text value. A first
 * helper is assigned to "SelectedSSFavoriteView". Each text it displays becomes the function name
 * that the second helper is reassigned to, using the regularity and numbers stored from the
 * constructor. Switch presses therefore go to whichever function that text last named.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Events;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    public class BookmarkToken : AssignerFunction
    {
        private AutoEventAssignerControl currentQuery;
        private AutoEventAssignerControl namePosition;
        /// <summary>
        /// The constructor takes the int before the regularity, while the base constructor and
        /// AssignByName take the regularity first. These three fields keep the values for every
        /// reassignment.
        /// </summary>
        private int sessionEnabled;
        private AssignerRegularity parentAddress;
        private int rootOutput;

        public BookmarkToken(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable,
                   DisplayAs.Kpad, null, InputValidity.SingleChannel, OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {
            this.sessionEnabled = sessionPosition;
            this.parentAddress = idInstance;
            this.rootOutput = userDataAvailable;
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            this.namePosition = new AutoEventAssignerControl(childHandler + "_HelperSelectControl", AssignerRegularity.NoGroup, 0, 0);
            ((EventAssignerControl)this.currentQuery).DisplayChanged += this.HideOptions;
            Assigner.TheAssigner.AssignByName(this.currentQuery, "SelectedSSFavoriteView", this.parentAddress, this.sessionEnabled, this.rootOutput, AssignerFunctionLocation.StartPosition5);
        }

        /// <summary>
        /// The displayed value is cast straight to TextValueEventArgs, so this handler needs text
        /// values. Its TxtValue is used unchanged as the function name.
        /// </summary>
        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            Assigner.TheAssigner.AssignByName(this.namePosition, ((TextValueEventArgs)sessionPosition).TxtValue, this.parentAddress, this.sessionEnabled, this.rootOutput, AssignerFunctionLocation.StartPosition5);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Non-switch values are dropped. Switch values are sent on unchanged.
            if (!( e is SwitchValueEventArgs )) return;
           ((AssignableControl)this.namePosition).Send(e);
        }
    }
}
