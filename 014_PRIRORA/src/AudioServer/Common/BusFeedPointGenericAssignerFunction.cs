/*
 * Assigner side of a bus feed point function: it turns operator input into a feed point value,
 * rejects points outside the parent's valid list, and turns the displayed value into the output
 * that is sent on. The parent function passed in is kept as a SelectionFactory and read again on
 * each call. Its ValidFeedPoints list decides input validity at construction, what AssignerAction
 * accepts, and the AvailableFeedPoints sent with prepare data. When that parent is also an
 * AspectScope, outputs also carry its default feed point and its feed relative to fader.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer.Common
{
    /// <summary>
    /// Convenience class for path feed point, so we don't have to always pass in feed point names.
    /// </summary>
    internal class BusFeedPointGenericAssignerFunction : GenericAssignerFunction
    {
        public BusFeedPointGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, GenericFunction parentFunction)
            : base(name, regularity, regular, index, DisplayAs.Assigner, legends, parentFunction, DisplayUnits.None)
        {
            PriroraAssert.Assert(parentFunction != null);
            validFeedPointSource = parentFunction as SelectionFactory;
            // With one valid feed point or none there is nothing to choose, so input is marked
            // SelectOnly; two or more feed points make it Valid.
            SetInputValidity(validFeedPointSource.ValidFeedPoints.Count > 1 ? InputValidity.Valid : InputValidity.SelectOnly, true);
        }

        public override ValueEventArgs AssignerAction(
            ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            ignoreAction = false;
            EnumValueEventArgs<BusFeedPoint> busFeedPoint;
            // Two input shapes are accepted: a BusFeedValueEventArgs, whose BusFeedValue is
            // rewrapped as an enum value, and an EnumValueEventArgs<BusFeedPoint>, which is used
            // as it is.
            var busFeedValue = linkedRawInputVal as BusFeedValueEventArgs;
            if (busFeedValue != null)
            {
                busFeedPoint = new EnumValueEventArgs<BusFeedPoint>(busFeedValue.BusFeedValue);
            }
            else
            {
                var feedPointEnumValue = linkedRawInputVal as EnumValueEventArgs<BusFeedPoint>;
                if (feedPointEnumValue != null)
                {
                    busFeedPoint = feedPointEnumValue;
                }
                else
                {
                    // Any other type is ignored and logged, and null is returned for it.
                    ignoreAction = true;
                    busFeedPoint = null;
                    BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is unsupported type {0}",
                        linkedRawInputVal.GetType());
                    PriroraAssert.Assert(false, "BusFeedPointGenericAssignerFunction received unsupported linkedRawInputVal");
                }
            }

            // Skipped when the action is already ignored, since busFeedPoint is then null. A point
            // missing from the valid list is still returned, but it is flagged with ignoreAction.
            if (!ignoreAction && !validFeedPointSource.ValidFeedPoints.Contains(busFeedPoint.EnumValue))
            {
                // Enumerated feed points need to be checked for operator input against the valid set, or else weird stuff happens,
                // Just never trust GUIs!
                ignoreAction = true;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0,
                    "Bus Feed Assigner Function given unsupported point {0}", busFeedPoint.EnumValue);
            }

            return busFeedPoint;
        }

        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var displayVal = currentDisplayVal as EnumValueEventArgs<BusFeedPoint>;
            PriroraAssert.Assert(displayVal != null);
            // Example: a display value of PostTrim with an AspectScope parent whose default feed
            // point function is null gives a BusEffectiveFeedValueEventArgs built from PostTrim,
            // Source and the parent's feed relative to fader.
            var broadcastTargetsFeedPoints = validFeedPointSource as AspectScope;
            ValueEventArgs busFeedVal;
            if (broadcastTargetsFeedPoints != null)
            {
                var defaultFeedPoint = broadcastTargetsFeedPoints.DefaultFeedPointFunction == null ? BusFeedPoint.Source : broadcastTargetsFeedPoints.DefaultFeedPointFunction.CurrentEnumValue.EnumValue;
                var busFeedRelFader = broadcastTargetsFeedPoints.GetFeedRelativeToFader();
                busFeedVal = new BusEffectiveFeedValueEventArgs(displayVal.EnumValue, defaultFeedPoint, busFeedRelFader);
            }
            else
            {
                // Parents that are not an AspectScope produce only the chosen feed point.
                busFeedVal = new BusFeedValueEventArgs(displayVal.EnumValue);
            }

            return busFeedVal;
        }

        protected override void CollatePrepareData()
        {
            // PrepareData is created once and then reused, but AvailableFeedPoints is refreshed
            // from the parent on every call before the base class collates the rest.
            if (PrepareData == null)
            {
                PrepareData = new BusFeedPrepareEventArgs();
            }
            var busFeedPrepareEventArgs = PrepareData as BusFeedPrepareEventArgs;
            PriroraAssert.Assert(busFeedPrepareEventArgs != null);
            busFeedPrepareEventArgs.AvailableFeedPoints = validFeedPointSource.ValidFeedPoints;
            base.CollatePrepareData();
        }

        /// <summary>
        /// Parent function cast as SelectionFactory; its valid feed points are read from it on each
        /// use rather than copied.
        /// </summary>
        private readonly SelectionFactory validFeedPointSource;
    }
}
