/*
 * Output-only real-valued display whose colour is chosen by the caller. Input is marked invalid
 * and ignored. Its prepare data fixes both the travel range and the scaled range to 0 through 0.1,
 * and the initial value is 0.0.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class StoreInfo : AssignerFunction
    {
        public StoreInfo(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, LedColourType containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.DisplayAsReal, new RealValueEventArgs(0.0), InputValidity.InputInvalid,
                   OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, containerInstance, true)
        {

        }

        protected override void Input(ValueEventArgs e)
        {
        }

        protected override void CollatePrepareData()
        {
            // Prepare data is created lazily on first collation and then reused.
            if (this.PrepareData == null)
                this.PrepareData = new RealPrepareEventArgs();
            RealPrepareEventArgs realPrepareData = (RealPrepareEventArgs)this.PrepareData;
            realPrepareData.TravelMin = realPrepareData.ScaledMin = 0.0;
            realPrepareData.TravelMax = realPrepareData.ScaledMax = 0.1;
            // The base is called after the ranges are set, so it works with these values.
            base.CollatePrepareData();
        }
    }
}
