/*
 * Exposes a rotary function whose range runs from zero to the item count of a string list shown by
 * another function. A helper control named ListScrollPosition_HelperControl is assigned to that
 * function. Its prepare events copy output validity across, and its display events carry the list
 * whose count becomes the new maximum. Each count change re-prepares the function, pulls the shown
 * value back inside the new range, and switches validity between Enabled and Connected depending
 * on whether the list is empty. ResolveBookmark moves the helper to "No Function" and resets the
 * count to zero.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class DirectorySet : AssignerFunction
    {
        /// <summary>
        /// Target that ResolveBookmark assigns the helper to, which moves it off whichever list
        /// function it was watching.
        /// </summary>
        private static readonly FunctionId nextLog = new FunctionId("No Function", AssignerRegularity.Surface, 0,
                                                                    0);

        /// <summary>
        /// Shared initial value of zero handed to the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs rootManager = new RealValueEventArgs(0);
        private readonly AutoEventAssignerControl logEnabled;
        /// <summary>
        /// Item count of the watched list; it is the upper end of both travel and scaled range, and
        /// zero puts the function into the Connected state.
        /// </summary>
        private int idList;

        public DirectorySet(FunctionId nextPropStore)
            : base(nextPropStore, DisplayAs.RotaryAbsolute,
                   rootManager, InputValidity.Enabled,
                   OutputValidity.Enabled, DisplayUnits.Leds, LedColourType.Lamp, true)
        {
            // The helper reuses this function's regularity, regular value and index, so it lines
            // up with the function's own id.
            logEnabled = new AutoEventAssignerControl("ListScrollPosition_HelperControl", nextPropStore.Regularity,
                                                      nextPropStore.Regular, nextPropStore.Index);
            // The helper's prepare events drive this function's output validity.
            logEnabled.PrepareChanged += ExtractResource;
            // The helper's display events deliver the string list whose count sets the range.
            logEnabled.DisplayChanged += DetachBuilder;
        }

        public void InsertMethod(FunctionId nextPropStore, AssignerFunctionLocation syncObjectCache)
        {
            // Until this is called the helper watches nothing, so the count stays at zero.
            Assigner.TheAssigner.AssignById(logEnabled, nextPropStore, syncObjectCache);
        }

        public void ResolveBookmark()
        {
            Assigner.TheAssigner.AssignById(logEnabled, nextLog, AssignerFunctionLocation.Primary);
            // Resetting the count to zero collapses the range to 0..0 and leaves input and output
            // Connected.
            SaveView(0);
        }

        protected override void CollatePrepareData()
        {
            // The existing args are reused when they are real-valued; otherwise new real args
            // replace PrepareData, so the range fields below always have an object to write into.
            RealPrepareEventArgs args = PrepareData as RealPrepareEventArgs;
            if (args == null)
            {
                PrepareData = args = new RealPrepareEventArgs();
            }
            // The range is written after the base call, so these values take precedence over
            // anything the base call puts into the same fields.
            base.CollatePrepareData();
            args.TravelMin = args.ScaledMin = 0;
            // Example: a list of 5 items gives travel and scaled range 0..5, and an empty list
            // gives 0..0.
            args.TravelMax = args.ScaledMax = idList;
        }

        private void ExtractResource(object nextPropStore, PrepareEventArgs syncObjectCache)
        {
            // Output validity follows whatever the watched function reports in its prepare data.
            SetOutputValidity(syncObjectCache.OutputValid, true);
        }

        private void DetachBuilder(object nextPropStore, ValueEventArgs syncObjectCache)
        {
            // Display values that are not string lists are ignored and leave the count unchanged.
            StringListValueEventArgs textListValueEventArgs = syncObjectCache as StringListValueEventArgs;
            if (textListValueEventArgs == null)
            {
                return;
            }
            List<String> textList = textListValueEventArgs.StringListValue;
            // A null list is treated as an empty one, giving a count of zero.
            SaveView(textList != null ? textList.Count : 0);
        }

        /// <summary>
        /// The count is stored first because the prepare step and the range check both read idList;
        /// re-preparing before the check means the new range is in effect when the value is tested.
        /// </summary>
        private void SaveView(int nextPropStore)
        {
            // if list has changed then
            idList = nextPropStore;
            // Prepare aggain
            PrepareAgainNoDisplay();
            // now validate
            EditView();
            // Validity is set last, after the range and the shown value already match the new
            // count.
            GeneratePane();
        }

        private void GeneratePane()
        {
            // Any non-zero count enables the function; zero drops both input and output to
            // Connected.
            bool doneIndex = !(idList == 0);
            SetInputValidity( doneIndex ? InputValidity.Enabled : InputValidity.Connected, true);
            SetOutputValidity( doneIndex ? OutputValidity.Enabled : OutputValidity.Connected, true);
        }

        private void EditView()
        {
            // This requires the last displayed value to be a RealValueEventArgs; rValue is
            // dereferenced without a null check.
            RealValueEventArgs rValue = LastDisplayedValue as RealValueEventArgs;
            double realValue = rValue.RealValue;
            // EnablePane is given the shown value with the bounds 0 and idList; a different result
            // is sent to the displays in place of the current value.
            double ebent = AspectStreamServerLayout.EnablePane<double>(realValue, 0, idList );
            if (realValue != ebent )
            {
                // Limit is out of range - adjust
                SendToDisplays( new RealValueEventArgs( ebent ) ); ;
            }
        }

        #region Assigner Function Overrides

        /// <summary>
        /// Function has received a value.
        /// Pass through real value only
        /// </summary>
        /// <param name="e">
        /// The event args specifying the value the function has received.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Only real values reach the displays; every other kind of input is dropped.
            RealValueEventArgs realValue = e as RealValueEventArgs;
            if (realValue != null)
            {
                SendToDisplays(e);
            }
        }

        #endregion
    }
}
