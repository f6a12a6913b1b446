/*
 * Function for a button's FunctionId whose prepare data can be overridden. ClearResource stores a
 * clone of the given args and re-prepares, after which CollatePrepareData supplies that clone
 * instead of the default. All input goes to the owning button's ClosePartition.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    internal class ReferenceActivityQueue : AssignerFunction
    {
        private readonly ConnectionServiceActivityQueue button;
        private PrepareEventArgs prepareArgs;

        public ReferenceActivityQueue(FunctionId functionId, ConnectionServiceActivityQueue owner) : base(functionId, DisplayAs.Pot, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.NotApplicable, LedColourType.NoColours, true)
        {
            button = owner;
        }

        public void ClearResource(PrepareEventArgs args)
        {
            // args must be an AssignerArgs or the cast throws. A clone that is not a
            // PrepareEventArgs leaves prepareArgs null, which restores the default data.
            prepareArgs = ((AssignerArgs)args).Clone() as PrepareEventArgs;
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            if (prepareArgs == null)
            {
                base.CollatePrepareData();
                return;
            }

            base.PrepareData = prepareArgs;
        }

        protected override void Input(ValueEventArgs e)
        {
            button.ClosePartition(e);
        }
    }
}
