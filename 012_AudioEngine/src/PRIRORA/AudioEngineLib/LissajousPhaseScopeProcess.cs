/*
 * Wraps a two-input Lissajous phase scope DSP block on the shared phase scope base, supplying its
 * own message codes, meter IDs and a single graph block. The constructor sets routes to silence
 * and phase inversion off, then Init resets the remaining settings, including zoom. Zoom updates
 * its field and sends it under m_lock. ResendMessages packs the whole state into one message, and
 * Check verifies each value against the engine in turn.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    ///     A C# Wrapper for the DSP Lissajous Phase Scope Process
    /// </summary>
    public class LissajousPhaseScopeProcess : PhaseScopeProcess
    {
        public const int NumGraphPointsPerTx = 160;
        /// <summary>
        /// Sizes the single meter graph registered in the constructor; the value is twice
        /// NumGraphPointsPerTx.
        /// </summary>
        public const int GraphDataBlockSize = 320;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="connections"> The class that holds the connections through which messages are sent and received. </param>
        /// <param name="lissScopeNum"> The process block ID/ number </param>
        public LissajousPhaseScopeProcess(ISendsToConnections connections, int lissScopeNum)
            : base(connections,
                  lissScopeNum,
                  CreateMeterIDs(lissScopeNum),
                  2,
                  FixedRoutes.LISSAJOUS_PHASE_SCOPE_START_SLOT,
                  4708,
                  4706,
                  4704,
                  4710,
                  4712,
                  4722,
                  4714,
                  4720,
                  4716)
        {
            m_inputRoute = new int[2];
            m_phaseInvert = new bool[2];
            m_sigPeakMeterIDs = new List<SignalAndPeakMeterIDs>();
            for (var i = 0; i < 2; i++)
            {
                // Each input gets two meter numbers, four per scope: scope 3, input 1 gives 2 * (3
                // * 2 + 1) = 14 for the signal and 15 for peak hold.
                var sigId = 2 * (lissScopeNum * 2 + i);
                m_sigPeakMeterIDs.Add(new SignalAndPeakMeterIDs
                {
                    SignalMeterID = new MeterID(17, sigId),
                    PeakHoldMeterID = new MeterID(17, sigId + 1)
                });
            }

            m_meterGraphIDs = new List<MeterGraphID> { new MeterGraphID(20, lissScopeNum, GraphDataBlockSize, 0) };

            // Routes and phase inversion are reset here rather than in Init, so a later Init call
            // leaves the current routing in place.
            for (var i = 0; i < m_inputRoute.Count(); ++i)
            {
                m_inputRoute[i] = FixedRoutes.SILENCE;
                m_phaseInvert[i] = false;
            }

            Init();
        }

        /// <summary>
        /// Static so it can be evaluated in the base constructor argument list before the instance
        /// exists.
        /// </summary>
        private static List<MeterID> CreateMeterIDs(int nameToken)
        {
            return new List<MeterID>
            {
                new MeterID(19, nameToken),
                new MeterID(18, nameToken)
            };
        }

        /// <summary>
        /// Sealed, so the call from the constructor always runs this body and never an override
        /// from a further subclass.
        /// </summary>
        public sealed override void Init()
        {
            m_inState = false;
            m_sampleRate = INIT_SAMPLE_RATE;
            m_meterType = 0;
            m_peakHoldTime = 0f;
            m_leqTime = 1f;
            m_zoom = 1f;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(4700, 128);
                msg.AddInt(Num);
                msg.AddBool(m_used);
                for (var input = 0; input < NumInputs; input++)
                {
                    msg.AddInt(m_inputRoute[input]);
                }

                msg.AddBool(m_inState);
                msg.AddDouble(m_sampleRate);
                msg.AddUInt(m_meterType);
                msg.AddFloat(m_peakHoldTime);
                msg.AddFloat(m_leqTime);
                for (var input = 0; input < NumInputs; input++)
                {
                    msg.AddBool(m_phaseInvert[input]);
                }

                // Zoom is appended last, after the per-input phase-invert flags.
                msg.AddFloat(m_zoom);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// Write-only; the value is stored and sent inside one lock, so the update cannot
        /// interleave with ResendMessages.
        /// </summary>
        public float Zoom { set { lock (m_lock) { m_zoom = value; SendFloatMessage(4718, m_zoom); } } }

        public override bool Check(Connection connection)
        {
            // The checks are chained with &&, so the first mismatch ends the sequence with false.
            var result = CheckBool(connection, 4703, "Lissajous phase Scope used", m_used);
            for (var i = 0; i < NumInputs; ++i)
            {
                result = result && CheckSIntIntInt(connection, 4709, "Lissajous phase scope input route", i, i, m_inputRoute[i]);
                result = result && CheckSIntIntBool(connection, 4717, "Lissajous phase scope phase invert", i, i, m_phaseInvert[i]);
            }
            result = result && CheckBool(connection, 4707, "Lissajous phase Scope in state", m_inState);
            result = result && CheckDouble(connection, 4705, "Lissajous phase scope sample rate", m_sampleRate);
            result = result && CheckUInt(connection, 4711, "Lissajous phase scope meter type", m_meterType);
            result = result && CheckFloat(connection, 4713, "Lissajous phase scope peak hold time", m_peakHoldTime);
            result = result && CheckFloat(connection, 4715, "Lissajous phase scope leq time", m_leqTime);
            result = result && CheckFloat(connection, 4719, "Lissajous phase scope zoom", m_zoom);
            return result;
        }
    }
}
