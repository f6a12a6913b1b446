/*
 * Assigner function that links a bus feed-point function to assigner input and output.
 * AssignerAction turns an incoming raw value, either BusFeedValueEventArgs or
 * EnumValueEventArgs<BusFeedPoint>, into enum args. It sets ignoreAction when the type is
 * unsupported or the point is not in the feed function's ValidFeedPoints. ConvertToOutput wraps
 * the displayed point for output. CollatePrepareData publishes the valid points before the base
 * class collates its own data.
 */
using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class BusFeedPointGenericAssignerFunction : GenericAssignerFunction
    {
        private readonly IFeedPointFunction m_feedPointFunction;

        public BusFeedPointGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, GenericFunction feedFunc)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsBusFeedPoint, legends, feedFunc)
        {
            // feedFunc must be non-null; it is then used as an IFeedPointFunction for the
            // valid-point list.
            PriroraAssert.Assert(feedFunc != null);
            m_feedPointFunction = feedFunc as IFeedPointFunction;

            // Feed function only allows synth input if there is more than one valid feed point
            SetInputValidity(m_feedPointFunction.ValidFeedPoints.Count > 1 ? InputValidity.InputValid : InputValidity.InputInvalid, true);
        }

        /// <summary>
        /// The returned args are always enum args or null. Callers should discard the result when
        /// ignoreAction is true.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            EnumValueEventArgs<BusFeedPoint> enumVal;

            if (linkedRawInputVal is BusFeedValueEventArgs feedVale)
            {
                enumVal = EnumValueEventArgs<BusFeedPoint>.GetEnumValueEventArgs(feedVale.BusFeedValue);
            }
            else if (linkedRawInputVal is EnumValueEventArgs<BusFeedPoint> enumLinkedRawInputVal)
            {
                enumVal = enumLinkedRawInputVal;
            }
            else
            {
                // An unsupported value type returns null with ignoreAction set, and it also fails
                // the assertion.
                ignoreAction = true;
                enumVal = null;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is unsupported type {0}", linkedRawInputVal.GetType());
                PriroraAssert.Assert(false, "BusFeedPointGenericAssignerFunction received unsupported linkedRawInputVal");
            }

            // Return unchanged if this per-path BusFeed function is asked to set a non-per-path value (currently only CleanFeed)
            if (!ignoreAction && !m_feedPointFunction.ValidFeedPoints.Contains(enumVal.EnumValue))
            {
                ignoreAction = true;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "Bus Feed Assigner Function given unsupported point {0}", enumVal.EnumValue);
            }

            // A point outside ValidFeedPoints is still returned, but ignoreAction is true. For
            // example, a point the per-path function does not list comes back unchanged and is
            // flagged to be ignored.
            return enumVal;
        }

        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var thisFeedArgs = currentDisplayVal as EnumValueEventArgs<BusFeedPoint>;
            PriroraAssert.Assert(thisFeedArgs != null);

            ValueEventArgs retVal;

            // Source feed functions output an effective feed that also carries the default point
            // and the position relative to the fader. If there is no default function, the default
            // point is PreFader.
            if (m_feedPointFunction is ISourceFeedPointFunction sourceFunction)
            {
                BusFeedPoint defaultBusPoint = sourceFunction.DefaultFeedPointFunction == null ? BusFeedPoint.PreFader : sourceFunction.DefaultFeedPointFunction.CurrentEnumValue.EnumValue;
                BusFeedRelativeToFader relativeToFader = sourceFunction.GetFeedRelativeToFader();

                retVal = BusEffectiveFeedValueEventArgs.GetSharedValueEventArgs(thisFeedArgs.EnumValue, defaultBusPoint, relativeToFader);
            }
            else
            {
                // Other feed functions output only the selected point.
                retVal = BusFeedValueEventArgs.GetSharedValueEventArgs(thisFeedArgs.EnumValue);
            }

            return retVal;
        }

        protected override void CollatePrepareData()
        {
            // PrepareData is created on the first call and reused on later calls.
            if (PrepareData == null)
            {
                PrepareData = new BusFeedPrepareEventArgs();
            }
            var busFeedPrepareEventArgs = PrepareData as BusFeedPrepareEventArgs;
            PriroraAssert.Assert(busFeedPrepareEventArgs != null);
            // AvailableFeedPoints is reassigned on every call, so the prepare data carries the
            // current list before base.CollatePrepareData runs.
            busFeedPrepareEventArgs.AvailableFeedPoints = m_feedPointFunction.ValidFeedPoints;
            base.CollatePrepareData();
        }
    }
}
