/*
 * An encoder that turns scroll steps from the surface into integer deltas for the DAW. DAW values
 * come back through the encoder base as LED ring values.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class SteppedEncoderDawAssignerFunction : EncoderDawAssignerFunctionBase
    {
        public SteppedEncoderDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage,
            System.Nullable<OutgoingMessagePortBehaviour> outgoingMessagePortBehaviour = default, System.Nullable<IncomingMessagePortBehaviour> incomingMessagePortBehaviour = default,
            int deltaScaleFactor = 1)
            : base(functionId, legends, dawControlMessage, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
            // Each step is scaled by 4 times deltaScaleFactor; with a factor of 2, a scroll value
            // of -3 sends -24.
            m_deltaMultiplier = 4 * deltaScaleFactor;
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.ScrollValueEventArgs scrollArgs = e as PRIRORA.NetworkTypes.ScrollValueEventArgs;

            if (scrollArgs != null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, "{0} received scroll encoder input {1}", Id, scrollArgs.ScrollValue);

                int transformedScrollValue = m_deltaMultiplier * scrollArgs.ScrollValue;
                // A zero result, from a zero scroll or a zero factor, sends nothing.
                if (transformedScrollValue != 0)
                {
                    SendToDaw(new IntDawControlValue(transformedScrollValue));
                }
            }
            else if (e is PRIRORA.NetworkTypes.RealValueEventArgs)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SteppedEncoderDawAssignerFunction.Input received {0} but needs ScrollValueEventArgs", e.GetType());
            }
        }

        protected override void CollatePrepareData()
        {
            // Only makes sure the prepare data is of the scroll type, replacing it otherwise,
            // before the base CollatePrepareData fills it in.
            PRIRORA.NetworkTypes.ScrollPrepareEventArgs prepareData = PrepareData as PRIRORA.NetworkTypes.ScrollPrepareEventArgs;

            if (prepareData == null)
            {
                prepareData = new PRIRORA.NetworkTypes.ScrollPrepareEventArgs();
                PrepareData = prepareData;
            }

			base.CollatePrepareData();
        }
        
        private readonly int m_deltaMultiplier;
    }
}
