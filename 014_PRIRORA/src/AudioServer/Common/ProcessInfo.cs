/*
 * Handles selection of a bus feed point for a parent whose ValidFeedPoints list decides what is
 * accepted. Incoming values arrive either as bus feed event args or as feed point enum args and
 * are normalised to an enum value, then rejected when unsupported or not in the list. On output
 * the shown point is wrapped as plain bus feed args, or, for a BuilderQueue parent, together with
 * its default and effective feed points. The same list is published in the prepare data.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer.Common
{
    internal class ProcessInfo : GenericAssignerFunction
    {
        private readonly MenuItemHelper context;

        public ProcessInfo(string caption,
                           AssignerRegularity regularity,
                           int name,
                           int parentName,
                           string[] previousName,
                           GenericFunction parent)
          : base(caption, regularity, name, parentName, DisplayAs.BusFeedPoint, previousName, parent, DisplayUnits.None)
        {
            PriroraAssert.Assert(parent != null);
            // The parent is expected to be a MenuItemHelper; every later method reads its
            // ValidFeedPoints through this field.
            context = parent as MenuItemHelper;
            // With two or more valid points only listed values are accepted, e.g. three points
            // give ValidListOnly; with one or none a value is valid if shown.
            SetInputValidity(context.ValidFeedPoints.Count > 1 ? InputValidity.ValidListOnly : InputValidity.ValidIfShown, true);
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                      ValueEventArgs currentUngroupedValue,
                                                      ValueEventArgs linkedRawInputVal,
                                                      out bool ignoreAction)
        {
            ignoreAction = false;
            EnumValueEventArgs<BusFeedPoint> feedValue;

            switch (linkedRawInputVal)
            {
                case BusFeedValueEventArgs eventArgs:
                    feedValue = new EnumValueEventArgs<BusFeedPoint>(eventArgs.BusFeedValue);
                    break;

                case EnumValueEventArgs<BusFeedPoint> returnArgs:
                    feedValue = returnArgs;
                    break;

                default:
                    ignoreAction = true;
                    feedValue = null;
                    BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error,
                                                          0,
                                                          "linkedRawInputVal is unsupported type {0}",
                                                          linkedRawInputVal.GetType());
                    PriroraAssert.Assert(false, "BusFeedPointGenericAssignerFunction received unsupported linkedRawInputVal");
                    break;
            }

            // The ignoreAction check comes first so the null feedValue from the default branch is
            // never dereferenced.
            if (!ignoreAction && !context.ValidFeedPoints.Contains(feedValue.EnumValue))
            {
                ignoreAction = true;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error,
                                                      0,
                                                      "Bus Feed Assigner Function given unsupported point {0}",
                                                      feedValue.EnumValue);
            }

            // The value is returned even when ignoreAction is set, so callers must honour the flag
            // rather than the result.
            return feedValue;
        }

        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal,
                                                       ValueEventArgs currentUngroupedVal,
                                                       ValueEventArgs currentVal)
        {
            var enumValueEventArgs = currentDisplayVal as EnumValueEventArgs<BusFeedPoint>;
            PriroraAssert.Assert(enumValueEventArgs != null);

            ValueEventArgs eventArgs;

            if (context is BuilderQueue buildQueueContext)
            {
                // Without a default feed point function the default falls back to BusFeedA.
                var defaultPoint = buildQueueContext.DefaultFeedPointFunction == null
                                     ? BusFeedPoint.BusFeedA
                                     : buildQueueContext.DefaultFeedPointFunction.CurrentEnumValue.EnumValue;

                var effectPoint = buildQueueContext.GetFeedRelativeToFader();
                eventArgs = new BusEffectiveFeedValueEventArgs(enumValueEventArgs.EnumValue, defaultPoint, effectPoint);
            }
            else
            {
                eventArgs = new BusFeedValueEventArgs(enumValueEventArgs.EnumValue);
            }

            return eventArgs;
        }

        protected override void CollatePrepareData()
        {
            // The prepare data object is created once and reused; its feed point list is refreshed
            // on every call before the base method runs.
            if (PrepareData == null)
            {
                PrepareData = new BusFeedPrepareEventArgs();
            }

            var busFeedPrepareEventArgs = PrepareData as BusFeedPrepareEventArgs;
            PriroraAssert.Assert(busFeedPrepareEventArgs != null);

            busFeedPrepareEventArgs.AvailableFeedPoints = context.ValidFeedPoints;

            base.CollatePrepareData();
        }
    }
}
