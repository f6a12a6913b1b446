using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Transfer function measurement block.
    /// </summary>
    public sealed class TfAnalyserProcess : MeteredProcessBlock, IGraphableProcessBlock, IInOutProcess
    {
        /// <summary>
        /// The DSP echoes one route per leg, so this count must match both the route array and the
        /// per-leg loop in Check.
        /// </summary>
        public const int NumLegs = 12;       // must match DSP analyser NumLegs
        public const int MaxRefDelay = 192000;    // 500ms at max sample rate (must not exceed command interpreter range)

        private const int RefSourceCopyIndex = 0;
        private const int MeasSourceCopyIndex = 1;

        /// <summary>
        /// The three TF graphs share one meter vector: each is NumTfValues long, laid out in
        /// GraphType order, so coherence starts at 0, magnitude at 320 and phase at 640 within the
        /// 960 values.
        /// </summary>
        public const int NumTfValues = 320;
        /// <summary>
        /// Equals NumTfValues times the three TF graph types; it has to change whenever a TF graph
        /// is added or removed.
        /// </summary>
        private const int NumTfGraphValues = 960;
        public const int NumIrValues = 320;
        public const int NumIrDisplayRangeValues = 2;
        /// <summary>
        /// The IR vector holds NumIrValues samples, then the display range values at offset 320;
        /// 320 + 2 = 322, leaving one more value before 323.
        /// </summary>
        private const int NumIrGraphValues = 323;

        /// <summary>
        /// The first three members are multiplied by NumTfValues to give graph offsets, so their
        /// order must match the TF meter vector layout.
        /// </summary>
        public enum GraphType
        {
            TfCoherence,
            TfMagDb,
            TfPhaseDeg,
            Ir,
            IrDisplayRangeMs
        };

        public enum MeterType
        {
            IrPeakDelayMs
        };

        // Data members which need to be 'remembered' for sending to the DSP on initialisation
        uint[] m_InputRoutes = new uint [NumLegs];              // route for each leg.
        /// <summary>
        /// Indexed by RefSourceCopyIndex and MeasSourceCopyIndex; it is sent as a whole array in
        /// ResendMessages.
        /// </summary>
        uint[]  m_Copy = new uint[2];                           // reference and measurement source indices
        bool    m_UsePolarAve = false;                          // true => Ave tf legs; false => separate measurement pairs
        uint    m_RefDelay = 0;                                 // reference leg delay (samples)
        uint    m_TfFifoAveLength = 1;                          // length of TF moving fifo average.
        uint    m_IrFifoAveLength = 1;                          // length of IR moving fifo average.
        TfAnalyserFftLength m_IrFftLength = TfAnalyserFftLength.Fft4K;
        TfAnalyserIrDisplayMode m_IrDisplay = TfAnalyserIrDisplayMode.Linear;
        int m_IrMeterCentreSample = 0;
        float   m_RefMagThreshDb = -80.0f;                      // Reference magnitude threshold (dB)    
        /// <summary>
        /// Sent to the DSP as a double; both Init and ResendMessages must keep it in step with this
        /// field.
        /// </summary>
        double m_irSamplesPerMeterValue = 1.0;
        bool m_play = true;




        /// <summary>
        /// Ctor
        /// </summary>
        public TfAnalyserProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum, UnregisterMenuItem(blockNum))
        {
            // Builds the graph IDs before Init, so MeterGraphIDList is never null once the block
            // has been constructed.
            MeterGraphIDList = ResolvePackage(blockNum);
            Init();
        }

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumOutputs => NumLegs;

        /// <summary>
        /// Mandatory for UpdatableProcessBlock
        /// </summary>
        public override int NumInputs => NumLegs;

        public bool InState { get; set; } = false;

        /// <summary>
        /// Gives meter 41 an index at the last value of this block's IR vector: for block 2, (2 +
        /// 1) * 323 - 1 = 968, which is the last value of the third 323-value slice.
        /// </summary>
        private static List<MeterID> UnregisterMenuItem(int nameToken)
        {
            MeterID m = new MeterID(41, (nameToken + 1) * NumIrGraphValues - 1);
            return new List<MeterID> { m };
        }

        public IReadOnlyList<MeterGraphID> MeterGraphIDList { get; private set; }

        /// <summary>
        /// Builds the five graph IDs in GraphType order, so ToGraphIndex can index this list
        /// straight away.
        /// </summary>
        private static List<MeterGraphID> ResolvePackage(int nameToken)
        {
            // 3 graph IDs for just this block
            var tf = new MeterGraphID(40, nameToken, NumTfGraphValues, (int)GraphType.TfCoherence * NumTfValues, NumTfValues);
            var mag = new MeterGraphID(40, nameToken, NumTfGraphValues, (int)GraphType.TfMagDb * NumTfValues, NumTfValues);
            var phase = new MeterGraphID(40, nameToken, NumTfGraphValues, (int)GraphType.TfPhaseDeg * NumTfValues, NumTfValues);
            // and IR response
            var ir = new MeterGraphID(41, nameToken, NumIrGraphValues, 0, NumIrValues);
            // The range values sit just after the IR samples, at offset NumIrValues within the
            // same 323-value vector.
            var irRange = new MeterGraphID(41, nameToken, NumIrGraphValues, NumIrValues, NumIrDisplayRangeValues);


            // List order must match GraphType, because GraphType values are used as indices here.
            return new List<MeterGraphID> { tf, mag, phase, ir, irRange };
        }

        /// <summary>
        /// init the processing block to default settings
        /// </summary>
        public override void Init()
        {
            // Every leg starts on silence, so no source is measured until a route is set.
            for (int iLeg = 0; iLeg < NumLegs; iLeg++)
            {
                m_InputRoutes[iLeg] = (uint)FixedRoutes.SILENCE;
            }

            // The defaults give reference source 0 and measurement source 1, which keeps the two
            // sources different.
            m_Copy[RefSourceCopyIndex] = 0;
            m_Copy[MeasSourceCopyIndex] = 1;

            m_UsePolarAve = false;
            m_RefDelay = 0;
            m_TfFifoAveLength = 1;
            m_IrFftLength = TfAnalyserFftLength.Fft4K;
            m_IrFifoAveLength = 1;
            m_IrDisplay = TfAnalyserIrDisplayMode.Linear;
            m_IrMeterCentreSample = 0;
            m_RefMagThreshDb = -80.0f;
            m_irSamplesPerMeterValue = 1.0f;
            m_play = true;
        }

        /// <summary>
        /// resends all messages to child object (generally a dsp)
        /// </summary>
        /// <param name="connectionsForResend">Connections to send the messages over</param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The DSP reads these fields in a fixed order, so this add sequence must not be
                // reordered without changing the DSP to match.
                var message = TxMessage.Allocate(8800, 128);

                message.AddUInt((uint)Num);

                message.AddBool(m_used);
                message.AddBool(m_UsePolarAve);
                message.AddBool(m_play);
                // Sends all NumLegs routes together, in leg order.
                message.AddUIntArray(m_InputRoutes);
                message.AddUIntArray(m_Copy);
                message.AddUInt(m_RefDelay);
                message.AddUInt(m_TfFifoAveLength);
                message.AddUInt(m_IrFifoAveLength);
                message.AddInt((int)m_IrFftLength);
                message.AddInt((int)m_IrDisplay);
                message.AddInt(m_IrMeterCentreSample);
                message.AddFloat(m_RefMagThreshDb);
                message.AddDouble(m_irSamplesPerMeterValue);

                connectionsForResend.SendMessage(message, false);
            }
        }

        /// <summary>
        /// Set an input route
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Stores the route before sending it, so the value read by Check matches what the
                // DSP was told; an input outside 0..NumLegs-1 throws here.
                m_InputRoutes[input] = (uint)route;
                SendIntUIntMessage(8804, input, m_InputRoutes[input]);
            }
        }

        /// <summary>
        /// Get an input route
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return (int)m_InputRoutes[input];
            }
        }

        public override int GetOutputSlot(int output)
        {
            // Each analyser owns NumLegs consecutive output slots: block 1, output 3 gives start +
            // 12 + 3.
            return FixedRoutes.TF_ANALYSER_START_SLOT + (Num * NumLegs) + output;
        }

        public uint ReferenceSourceIndex
        {
            // Reads are not locked; only the setters take m_lock.
            get { return (this.m_Copy[0]); }
            set
            {
                lock (m_lock)
                {
                    this.m_Copy[0] = value;
                    this.SendUIntMessage(8806, value);
                }
            }
        }

        public uint MeasurementSourceIndex
        {
            get { return (this.m_Copy[1]); }
            set
            {
                lock (m_lock)
                {
                    this.m_Copy[1] = value;
                    this.SendUIntMessage(8808, value);
                }
            }
        }

        /// <summary>
        /// Average magnitude and phase of each leg before delay reference
        /// </summary>
        public bool TfUsePolarAve
        {
            get { return (this.m_UsePolarAve); }
            set
            {
                lock (m_lock)
                {
                    this.m_UsePolarAve = value;
                    this.SendBoolMessage(8816, value);
                }
            }
        }

        /// <summary>
        /// Set the TF measurement reference delay
        /// </summary>
        public uint TfRefDelay
        {
            get { return (this.m_RefDelay); }
            set
            {
                lock (m_lock)
                {
                    this.m_RefDelay = value;
                    this.SendUIntMessage(8812, value);
                }
            }
        }

        /// <summary>
        /// Set the TF fifo average length
        /// </summary>
        public uint TfFifoAveLength
        {
            get { return (this.m_TfFifoAveLength); }
            set
            {
                lock (m_lock)
                {
                    this.m_TfFifoAveLength = value;
                    this.SendUIntMessage(8814, value);
                }
            }
        }

        /// <summary>
        /// Set the IR FFT length
        /// </summary>
        public TfAnalyserFftLength IrFftLength
        {
            get { return (this.m_IrFftLength); }
            set
            {
                lock (m_lock)
                {
                    this.m_IrFftLength = value;
                    this.SendIntMessage(8818, (int)value);
                }
            }
        }

        /// <summary>
        /// Set the IR moving fifo average length
        /// </summary>
        public uint IrFifoAveLength
        {
            get { return (this.m_IrFifoAveLength); }
            set
            {
                lock (m_lock)
                {
                    this.m_IrFifoAveLength = value;
                    this.SendUIntMessage(8820, value);
                }
            }
        }

        /// <summary>
        /// Set the IR display mode
        /// </summary>
        public TfAnalyserIrDisplayMode IrDisplay
        {
            get { return (this.m_IrDisplay); }
            set
            {
                lock (m_lock)
                {
                    this.m_IrDisplay = value;
                    this.SendIntMessage(8822, (int)value);
                }
            }
        }

        /// <summary>
        /// Set the IR vector samples per meter value.
        /// </summary>
        public double IrSamplesPerMeterValue
        {
            get { return (this.m_irSamplesPerMeterValue); }
            set
            {
                lock (m_lock)
                {
                    this.m_irSamplesPerMeterValue = value;
                    this.SendDoubleMessage(8826, value);
                }
            }
        }

        /// <summary>
        /// Set the IR meter centre sample
        /// </summary>
        public int IrMeterCentreSample
        {
            get { return (this.m_IrMeterCentreSample); }
            set
            {
                lock (m_lock)
                {
                    this.m_IrMeterCentreSample = value;
                    this.SendIntMessage(8824, value);
                }
            }
        }

        /// <summary>
        /// Set any TFA legs with a magnitude more than this value below the corresponding reference leg to zero (dB)
        /// </summary>
        public float RefMagThreshDb
        {
            get { return (this.m_RefMagThreshDb); }
            set
            {
                lock (m_lock)
                {
                    this.m_RefMagThreshDb = value;
                    this.SendFloatMessage(8810, value);
                }
            }
        }

        /// <summary>
        /// Enable or disable play
        /// </summary>
        public bool Play
        {
            get { return (this.m_play); }
            set
            {
                lock (m_lock)
                {
                    this.m_play = value;
                    this.SendBoolMessage(8828, value);
                }
            }
        }

        /// <summary>
        /// Initialise the transfer function measurements
        /// </summary>
        public void ResetTransferFunction()
        {
            lock (m_lock)
            {
                this.SendMessage(8830);
            }
        }

        /// <summary>
        /// Initialise the impulse response measurements
        /// </summary>
        public void ResetImpulseResponse()
        {
            lock (m_lock)
            {
                this.SendMessage(8831);
            }
        }

        /// <summary>
        /// used for verifying the state of the dsp block
        /// </summary>
        /// <param name="connection">Connection from which to expect the echo</param>
        public override bool Check(Connection connection)
        {
            // Each check keeps running after a failure, because `&& res` is on the right, so every
            // mismatch gets reported and the result is false if any check failed.
            bool res = CheckBool(connection, 8803, "TFA used", m_used);

            for (int iLeg = 0; iLeg < NumLegs; iLeg++)
            {
                // The leg index is passed twice, apparently once for each of the two index fields
                // in the echo.
                res = CheckSIntIntInt(connection, 8805, "TFA inputRoute" + iLeg, iLeg, iLeg, (int)m_InputRoutes[iLeg]) && res;
            }

            res = CheckUInt(connection, 8807, "TFA refSource", m_Copy[0]) && res;
            res = CheckUInt(connection, 8809, "TFA measSource", m_Copy[1]) && res;
            res = CheckBool(connection, 8817, "TFA tfUsePolarAve", m_UsePolarAve) && res;
            res = CheckUInt(connection, 8813, "TFA tfRefDelay", m_RefDelay) && res;
            res = CheckUInt(connection, 8815, "TFA tfFifoAveLen", m_TfFifoAveLength) && res;
            res = CheckInt(connection, 8819, "TFA irFftLen", (int)m_IrFftLength) && res;
            res = CheckUInt(connection, 8821, "TFA irFifoAveLen", m_IrFifoAveLength) && res;
            res = CheckInt(connection, 8823, "TFA irDisplay", (int)m_IrDisplay) && res;
            res = CheckInt(connection, 8825, "TFA irMeterCentreSample", m_IrMeterCentreSample) && res;
            res = CheckFloat(connection, 8811, "TFA refMagThresh", m_RefMagThreshDb) && res;
            res = CheckDouble(connection, 8827, "TFA irSamplesPerMeterValue", m_irSamplesPerMeterValue) && res;
            res = CheckBool(connection, 8829, "TFA play", m_play) && res;

            // This is true only when every echo matched the stored state.
            return (res);
        }
    }

    public static class TransferFunctionAnalyserProcessEx
    {
        /// <summary>
        /// Both helpers are plain casts, so enum values must stay the same as the meter and graph
        /// list indices.
        /// </summary>
        public static int ToMeterIndex(this TfAnalyserProcess.MeterType type) => (int)type;
        public static int ToGraphIndex(this TfAnalyserProcess.GraphType type) => (int)type;
    }
}
