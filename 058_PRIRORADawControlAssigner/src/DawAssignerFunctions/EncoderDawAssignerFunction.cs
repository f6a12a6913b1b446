using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    /// <summary>
    /// Turns encoder deltas into integer DAW steps using a fictive map of positions, where one full
    /// turn equals nominalFullTurnDelta.
    /// </summary>
    public class EncoderDawAssignerFunction : EncoderDawAssignerFunctionBase
    {
        private readonly DeltaValueDecoder deltaValueDecoder;

        // Encoders for DAW control are not "delta-encoders" - they are absolute, but not infinite rotation
        // and we determine delta based on last/current value difference to support higher delta values in the daw.
        // This is a map of the full set of fictive encoder positions, with nominalFullTurnDelta giving a "full turn"
        // A "full turn" can then be divided over several clicks/deltas.
        // Higher value will give smoother feel, but require multiple clicks to change value significantly.
        // Lower value will give less smooth feel, but requires less clicks to change value significantly.
        private const int mapSize = 400;
        private readonly int nominalFullTurnDelta;

        /// <summary>
        /// deltaScaleFactor trims the map so that a "full turn" takes more or less DAW control encoder deltas.
        /// Higher value will give smoother feel, but require multiple clicks to change value significantly.
        /// Lower value will give less smooth feel, but requires less clicks to change value significantly.
        /// </summary>
        public EncoderDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage,
                                          OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour = null,
                                          IncomingMessagePortBehaviour? incomingMessagePortBehaviour = null,
                                          double deltaScaleFactor = 1.0)
            : base(functionId, legends, dawControlMessage, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
            // The map size is scaled and rounded to an integer; a factor of 0.5 gives 200
            // positions per turn, and 1.5 gives 600.
            nominalFullTurnDelta = Convert.ToInt32(mapSize * deltaScaleFactor);
            deltaValueDecoder = new DeltaValueDecoder(NominalFullTurnDelta, 4);
        }

        public int NominalFullTurnDelta => nominalFullTurnDelta;

        /// <summary>
        /// Handle incoming assigner callback
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            if (e is DeltaValueEventArgs deltaValueEventArgs)
            {
                int processedDeltaValue = deltaValueDecoder.ProcessDeltaValue(deltaValueEventArgs);
                s_trace.TraceEvent(TraceEventType.Verbose,"{0} received encoder input {1}, scaled to {2}",
                                   Id, deltaValueEventArgs.DeltaValue, processedDeltaValue);

                // Movements too small to make a whole step give 0 and are not sent, so the DAW
                // sees no empty steps.
                if (processedDeltaValue != 0)
                {
                    SendToDaw(new IntDawControlValue(processedDeltaValue));
                }
            }
            else if (e is RealValueEventArgs)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "EncoderDawAssignerFunction.Input received {0} but needs DeltaValueEventArgs", e.GetType());
            }
        }

        protected override void CollatePrepareData()
        {
            // Keeps any prepare data that is already delta-based and replaces anything else, so
            // the encoder is always prepared with delta data.
            if (!(PrepareData is DeltaPrepareEventArgs))
            {
                var prepareEventArgs = new DeltaPrepareEventArgs();
                PrepareData = prepareEventArgs;
            }
            base.CollatePrepareData();
        }
    }
}
