/*
 * Keeps the latest focus fader path, a regularity and a number, reported by a per-console helper
 * assigned to "FocusFaderPath". On a Press, it passes that pair to CloseConfig on the object
 * returned by ProcessToken.CleanTextFile, then calls SortPartition(true) on the ReferenceList it
 * gets back.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ViewManager : AssignerFunction
    {
        private int optionsCache;
        private AssignerRegularity firstReason;

        public ViewManager(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable = 0)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.DisplayAsReal, null, InputValidity.InputValid,
                   OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // The helper is a local variable. It is created with this function's own regularity
            // and numbers, but assigned per console with 0, 0.
            var t = new EventAssignerControl("SelectFocusFaderPathFn.Helper", sessionPosition, idInstance, userDataAvailable);
            t.DisplayChanged += this.UpdateOutline;
            Assigner.TheAssigner.AssignByName(t, "FocusFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        private void UpdateOutline(object childHandler, ValueEventArgs sessionPosition)
        {
            var e = sessionPosition as RegularityRegularValueEventArgs;
            // Values that are not path values are ignored, and the previous path is kept.
            if (e == null)
                return;
            this.optionsCache = e.Regular;
            this.firstReason = e.Regularity;
        }

        protected override void Input(ValueEventArgs e)
        {
            var sevent = e as SwitchValueEventArgs;
            // Only a Press acts, and only once a regularity other than NotSet has been stored.
            if (sevent == null || sevent.SwitchValue != SwitchEventType.Press || this.firstReason == AssignerRegularity.NotSet)
                return;
            ReferenceList t = ProcessToken.CleanTextFile().CloseConfig(this.firstReason, this.optionsCache);
            t.SortPartition(true);
        }
    }
}
