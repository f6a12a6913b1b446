/*
 * Provides a real-valued scroll position whose range follows the length of a list function chosen
 * at run time. A helper control is connected to the list by AttachListFunction and to an empty
 * function id by DetachListFunction. Each string-list report sets the item count and prepares the
 * range from 0 to that count again. It then clamps the shown position into that range and enables
 * input and output only when the list has items. Real input is sent straight to the displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ListScrollPositionAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Function id with NotSet regularity, used to disconnect the helper control.
        /// </summary>
        private static readonly FunctionId noList = new FunctionId("No Function", AssignerRegularity.NotSet,
            0, 0);

        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0.0);

        private static readonly string[] scrollLegends = {"Scroll"};

        private readonly AutoEventAssignerControl listLength;

        private int listCount;

        public ListScrollPositionAssignerFunction(FunctionId id) :
            base(id, DisplayAs.DisplayAsReal, initialValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            AddLegends(scrollLegends);

            listLength = new AutoEventAssignerControl("ListScrollPosition_HelperControl", id.Regularity, id.Regular,
                id.Index);

            listLength.PrepareChanged += ListLengthPrepareChangedHandler;
            listLength.DisplayChanged += ListLengthDisplayChangedHandler;
        }

        public void AttachListFunction(FunctionId listFunctionId)
        {
            Assigner.TheAssigner.AssignById(listLength, listFunctionId);
        }

        public void DetachListFunction()
        {
            Assigner.TheAssigner.AssignById(listLength, noList);
            // Resets the range to empty and disables input and output straight away.
            SetListSize(0);
        }
        
        protected override void CollatePrepareData()
        {
            // Reuses the existing real prepare data or creates new data. After the base runs, it
            // overrides the range so travel and scale both run from 0 to the item count.
            if (!(PrepareData is RealPrepareEventArgs realPrepareData))
            {
                PrepareData = realPrepareData = new RealPrepareEventArgs();
            }

            base.CollatePrepareData();

            realPrepareData.TravelMin = realPrepareData.ScaledMin = 0;
            // Example: a list of 12 items gives TravelMax and ScaledMax of 12.
            realPrepareData.TravelMax = realPrepareData.ScaledMax = listCount;
        }

        private void ListLengthPrepareChangedHandler(object sender, PrepareEventArgs e)
        {
            // Output validity follows the prepare data of the list function.
            SetOutputValidity(e.OutputValid, true);
        }

        private void ListLengthDisplayChangedHandler(object sender, ValueEventArgs e)
        {
            if (!(e is StringListValueEventArgs stringListValueEventArgs))
            {
                return;
            }

            // A null list counts as zero items.
            SetListSize(stringListValueEventArgs.StringListValue?.Count ?? 0);
        }

        private void SetListSize(int listSize)
        {
            listCount = listSize;

            // Prepares again before clamping, so the new range is in place when a clamped value is
            // sent.
            PrepareAgainNoDisplay();

            UpdateListDisplay();

            ValidateInputOutput();
        }

        private void ValidateInputOutput()
        {
            var enabled = (listCount != 0);

            SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            SetOutputValidity(enabled ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
        }

        private void UpdateListDisplay()
        {
            // Check the list is being displayed in range.
            var outputValue = ((RealValueEventArgs) LastDisplayedValue).RealValue;
            // Example: position 15 with a list of 10 items is sent as 10. An empty list clamps
            // every position to 0.
            var limitedOutputValue = RangeLimitHelper.RangeLimit(outputValue, 0d, (double) listCount);
            if (outputValue != limitedOutputValue)
            {
                SendToDisplays(new RealValueEventArgs(limitedOutputValue));
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is RealValueEventArgs)
            {
                SendToDisplays(e);
            }
        }
    }
}
