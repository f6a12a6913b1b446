/*
 * Assigns a bus feed point, checking each point against the valid list of a menu-driven feed point
 * function. Raw input is accepted as either a bus feed value or a BusFeedPoint enum. Any other
 * type, or any point missing from the valid list, is ignored and traced as an error. Output is a
 * plain bus feed value, unless the source also exposes method options; then it is an effective
 * feed value that adds the default feed point and the feed position relative to the fader. Prepare
 * data carries the valid points.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.UtilsLib;

namespace AudioServer.Common {
    /// <summary>
    /// Assigns a parameter using the Bus Feed Point enum on Neo products.
    /// </summary>
    internal class BookmarkInfo : GenericAssignerFunction {
        /// <summary>
        /// Menu function that supplies the valid feed points; the same object is tested for method
        /// options when output is built.
        /// </summary>
        readonly MenuManager feedPointSource;

        public BookmarkInfo(string name, AssignerRegularity regularity, int index, int subIndex,
                             string[] legends, GenericFunction feedPointFunction)
            : base(name, regularity, index, subIndex, DisplayAs.BusFeedPoint, legends, feedPointFunction, DisplayUnits.Unitless) {
            PriroraAssert.Assert(feedPointFunction != null);
            feedPointSource = feedPointFunction as MenuManager;

            // With only one valid feed point there is nothing to choose, so input validity is
            // conditional; with several, input is always accepted.
            SetInputValidity(feedPointSource.ValidFeedPoints.Count > 1 ? InputValidity.Always : InputValidity.Conditional, noExceptions: true);
        }

        /// <summary>
        /// Returns the point to apply and sets ignoreAction when it must be dropped. For a point
        /// outside the valid list, the message is still returned, with ignoreAction true.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                       ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
            ignoreAction = false;
            EnumValueEventArgs<BusFeedPoint> message;
            // Bus feed values are unwrapped into the enum form, so both accepted input types leave
            // this block as the same type.
            if (linkedRawInputVal is BusFeedValueEventArgs) {
                message = new EnumValueEventArgs<BusFeedPoint>(((BusFeedValueEventArgs)linkedRawInputVal).BusFeedValue);
            }
            else if (linkedRawInputVal is EnumValueEventArgs<BusFeedPoint>) {
                message = (EnumValueEventArgs<BusFeedPoint>)linkedRawInputVal;
            }
            else {
                ignoreAction = true;
                message = null;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is unsupported type {0}", linkedRawInputVal.GetType());
                PriroraAssert.Assert(false, "BusFeedPointGenericAssignerFunction received unsupported linkedRawInputVal");
            }

            // The check is skipped when the type was already rejected. Example: if ValidFeedPoints
            // holds two points, a third point arriving from a linked control is rejected and
            // logged here.
            if (!ignoreAction && !feedPointSource.ValidFeedPoints.Contains(message.EnumValue)) {
                ignoreAction = true;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "Bus Feed Assigner Function given unsupported point {0}", message.EnumValue);
            }

            return message;
        }

        /// <summary>
        /// currentDisplayVal is expected in the enum form that AssignerAction returns.
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal) {
            EnumValueEventArgs<BusFeedPoint> pointvalue = currentDisplayVal as EnumValueEventArgs<BusFeedPoint>;
            PriroraAssert.Assert(pointvalue != null);

            ValueEventArgs ret;

            // The extra fields of the effective value are only available when the feed point
            // source also implements MethodOptions.
            MethodOptions optOptions = feedPointSource as MethodOptions;
            if (optOptions != null) {
                // Without a default feed point function, NotImplemented is used as the default
                // point.
                BusFeedPoint busFeedPoint = optOptions.DefaultFeedPointFunction == null
                    ? BusFeedPoint.NotImplemented
                    : optOptions.DefaultFeedPointFunction.CurrentEnumValue.EnumValue;
                BusFeedRelativeToFader rfFeedRelativeToFader = optOptions.GetFeedRelativeToFader();

                ret = new BusEffectiveFeedValueEventArgs(pointvalue.EnumValue, busFeedPoint, rfFeedRelativeToFader);
            }
            else {
                // Without method options, only the selected point is sent.
                ret = new BusFeedValueEventArgs(pointvalue.EnumValue);
            }

            return ret;
        }

        protected override void CollatePrepareData()
            {
                // Prepare data is created on the first collation and reused after that; the cast
                // below expects the bus feed type.
                if (this.PrepareData == null) { this.PrepareData = new BusFeedPrepareEventArgs(); }

                var busPrepareData = this.PrepareData as BusFeedPrepareEventArgs;

                PriroraAssert.Assert(busPrepareData != null);

                // Refilled on every collation so the list matches the current valid feed points.
                busPrepareData.AvailableFeedPoints = feedPointSource.ValidFeedPoints;

                // Base collation runs last, after the feed point list has been set.
                base.CollatePrepareData();
            }
    }
}
