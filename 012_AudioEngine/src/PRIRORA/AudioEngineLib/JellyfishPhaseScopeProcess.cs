/*
 * Wraps a three-input phase scope DSP block. The constructor passes the shared base a set of fixed
 * message codes and meter IDs. It then allocates per-input route and phase-invert arrays and
 * per-input meter IDs, and calls Init to fill in defaults. Setters and ResendMessages take m_lock,
 * so the full-state message sees a consistent snapshot of routes, settings and the two selected
 * legs in idCache. Check compares each value held here against the engine.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    ///     Jellyfish Phase Scope dsp block class.
    /// </summary>
    public class JellyfishPhaseScopeProcess : PhaseScopeProcess
    {
        public const int MaxNumInputs = 3;
        /// <summary>
        /// Holds the two leg indices the scope compares. SetPhaseLegs sends it as a whole array,
        /// Check compares it as an array, and Init resets it to legs 0 and 1.
        /// </summary>
        private readonly int[] idCache = new int[2];

        public JellyfishPhaseScopeProcess(ISendsToConnections connections, int jellyScopeNum)
            : base(connections,
                  jellyScopeNum,
                  CreateMeterIDs(jellyScopeNum),
                  MaxNumInputs,
                  FixedRoutes.JELLYFISH_PHASE_SCOPE_START_SLOT,
                  4808,
                  4806,
                  4804,
                  4810,
                  4812,
                  4822,
                  4814,
                  4820,
                  4816)
        {
            m_inputRoute = new int[MaxNumInputs];
            m_phaseInvert = new bool[MaxNumInputs];
            m_sigPeakMeterIDs = new List<SignalAndPeakMeterIDs>();
            for (var i = 0; i < MaxNumInputs; ++i)
            {
                // Each scope owns six consecutive meter numbers, with the signal on the even one
                // and peak hold on the odd one; for scope 1, input 2 gives 2 * (1 * 3 + 2) = 10
                // and 11.
                var sigId = 2 * (jellyScopeNum * MaxNumInputs + i);
                m_sigPeakMeterIDs.Add(new SignalAndPeakMeterIDs
                {
                    SignalMeterID = new MeterID(21, sigId),
                    PeakHoldMeterID = new MeterID(21, sigId + 1)
                });
            }

            m_meterGraphIDs = new List<MeterGraphID> { new MeterGraphID(24, jellyScopeNum, MaxNumInputs, 0) };

            // Init indexes m_inputRoute and m_phaseInvert, so it has to run after those arrays are
            // allocated above.
            Init();
        }

        /// <summary>
        /// Static because it is called inside the base constructor call, where instance members
        /// cannot yet be used.
        /// </summary>
        private static List<MeterID> CreateMeterIDs(int nameToken)
        {
            return new List<MeterID>
            {
                new MeterID(23, nameToken),
                new MeterID(22, nameToken)
            };
        }

        public sealed override void Init()
        {
            for (var i = 0; i < m_inputRoute.Count(); ++i)
            {
                m_inputRoute[i] = FixedRoutes.SILENCE;
                m_phaseInvert[i] = false;
            }

            m_inState = false;
            m_sampleRate = INIT_SAMPLE_RATE;
            m_meterType = 0;
            m_peakHoldTime = 0f;
            m_leqTime = 1f;
            idCache[0] = 0;
            idCache[1] = 1;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            // The lock is held while the message is built and sent, so setters that also lock
            // m_lock cannot change values partway through the message.
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(4800, 128);
                msg.AddInt(Num);
                msg.AddBool(m_used);
                for (var input = 0; input < MaxNumInputs; input++)
                {
                    msg.AddInt(m_inputRoute[input]);
                }

                msg.AddBool(m_inState);
                msg.AddDouble(m_sampleRate);
                msg.AddUInt(m_meterType);
                msg.AddFloat(m_peakHoldTime);
                msg.AddFloat(m_leqTime);
                for (var input = 0; input < MaxNumInputs; input++)
                {
                    msg.AddBool(m_phaseInvert[input]);
                }

                msg.AddInt(idCache[0]);
                msg.AddInt(idCache[1]);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// Sets the two input legs that the phase scope compares.
        /// </summary>
        /// <param name="leg0"> A signal leg number to be set as the Set A signal </param>
        /// <param name="leg1"> A signal leg number to be set as the Set B signal </param>
        public void SetPhaseLegs(int leg0, int leg1)
        {
            // Out-of-range legs are dropped silently, with nothing stored or sent; equal legs
            // pass, so leg0 == leg1 is accepted.
            if (leg0 < 0 || leg0 >= MaxNumInputs ||
                leg1 < 0 || leg1 >= MaxNumInputs)
            {
                return;
            }

            lock (m_lock)
            {
                idCache[0] = leg0;
                idCache[1] = leg1;
                SendIntArrayMessage(4818, idCache);
            }
        }

        public override bool Check(Connection connection)
        {
            // Each later step uses &&, so after the first mismatch the remaining checks are
            // skipped and false is returned.
            var result = CheckBool(connection, 4803, "Jellyfish Phase Scope used", m_used);
            for (var i = 0; i < MaxNumInputs; ++i)
            {
                result = result && CheckSIntIntInt(connection, 4809, "Jellyfish Phase Scope input route", i, i, m_inputRoute[i]);
                result = result && CheckSIntIntBool(connection, 4817, "Jellyfish phase scope phase invert", i, i, m_phaseInvert[i]);
            }

            result = result && CheckBool(connection, 4807, "Jellyfish Phase Scope in state", m_inState);
            result = result && CheckDouble(connection, 4805, "Jellyfish Phase Scope sample rate", m_sampleRate);
            result = result && CheckUInt(connection, 4811, "Jellyfish Phase Scope meter type", m_meterType);
            result = result && CheckFloat(connection, 4813, "Jellyfish Phase Scope peak hold time", m_peakHoldTime);
            result = result && CheckFloat(connection, 4815, "Jellyfish Phase Scope leq time", m_leqTime);

            // Compares both stored leg indices in one array check.
            result = result && CheckIntArray(connection, 4819, "Jellyfish Phase Scope phase legs", idCache);
            return result;
        }
    }
}
