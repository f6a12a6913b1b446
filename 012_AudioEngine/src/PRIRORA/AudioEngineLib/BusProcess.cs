/*
 * Models a mixing bus with 726 input legs, each holding a route and a gain, and a single output
 * slot. Route and gain setters index the leg list directly, update it under m_lock and send one
 * message. ResendMessages splits the full leg list into chunks of up to 126 legs, each in its own
 * message. Check queries the route and gain of every leg.
 */
using System.Collections.Generic;
using AudioEngine;

namespace PRIRORA.AudioEngineLib {
    public sealed class BusProcess : ProcessBlock {
        public const int MaxNumInputs = 726;
        private const int MessageBufferBytes = 1024;
        private const int busLegsGroupSize = 126;
        private readonly List<BusLeg> m_busLegs = new List<BusLeg>();

        public BusProcess(ISendsToConnections connections, int busNum)
            : base(connections, busNum) {
            // The legs are created before Init is called, because Init's reset loop only covers
            // whatever the list already holds.
            for (int ii = 0; ii < MaxNumInputs; ii++) {
                m_busLegs.Add(new BusLeg());
            }
            Init();
        }

        public override void Init() {
            for (int ii = 0; ii < m_busLegs.Count; ii++) {
                m_busLegs[ii].Reset();
            }
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                int numLegs = m_busLegs.Count;
                int numLegsLeft = numLegs;
                int startLeg = 0;

                // For 726 legs this builds six messages, starting at legs 0, 126, 252, 378, 504
                // and 630. The last one ends at 725 because of the Min. It is also the only
                // message whose flag is true, since 96 legs remain when it is built.
                while (numLegsLeft > 0)
                {
                    int endLeg = System.Math.Min(startLeg + busLegsGroupSize - 1, numLegs - 1);
                    
                    TxMessage msg = TxMessage.Allocate(400, MessageBufferBytes);
                    msg.AddInt(Num);
                    msg.AddInt(startLeg);
                    msg.AddInt(endLeg);
                    msg.AddBool(numLegsLeft <= busLegsGroupSize);
                    for (int i = startLeg; i <= endLeg; i++)
                    {
                        msg.AddInt(m_busLegs[i].Route);
                        msg.AddFloat((float)m_busLegs[i].Gain);
                    }
                    connectionsForResend.SendMessage(msg, false);

                    startLeg += busLegsGroupSize;
                    numLegsLeft -= busLegsGroupSize;
                }
            }
        }

        public override int NumOutputs => 1;

        public override int NumInputs => MaxNumInputs;

        public override int GetOutputSlot(int output) {
            return FixedRoutes.BUS_START_SLOT + Num;
        }

        /// <summary>
        /// There is no range check. An input outside 0 to 725 makes the list indexer throw
        /// ArgumentOutOfRangeException while the lock is held, and the lock statement releases the
        /// lock.
        /// </summary>
        public override void SetInputRoute(int input, int route) {
            lock (m_lock) {
                m_busLegs[input].Route = route;
                SendIntIntMessage(402, input, route);
            }
        }

        public override int GetInputRoute(int input) {
            int retVal;
            lock (m_lock) {
                retVal = m_busLegs[input].Route;
            }
            return retVal;
        }

        public void SetInputGain(int input, double gain) {
            lock (m_lock) {
                m_busLegs[input].Gain = gain;
                // The gain is stored as a double but sent as a float, and Check compares against
                // the same float cast.
                SendIntFloatMessage(404, input, (float)gain);
            }
        }

        public double GetInputGain(int input) {
            lock (m_lock) {
                return m_busLegs[input].Gain;
            }
        }

        /// <summary>
        /// Returns the highest valid input index, which is 725.
        /// </summary>
        public int MaxInput() {
            return MaxNumInputs - 1;
        }

        /// <summary>
        /// Runs 1452 queries, a route and a gain for each leg. The &amp;= operator keeps going
        /// after a failure.
        /// </summary>
        public override bool Check(Connection connection) {
            bool ok = true;
            for (int ii = 0; ii < m_busLegs.Count; ii++) {
                ok &= CheckSIntIntInt(connection, 403, "bus input route", ii, ii, m_busLegs[ii].Route);
                ok &= CheckSIntIntFloat(connection, 405, "bus input gain", ii, ii, (float)m_busLegs[ii].Gain);
            }
            return ok;
        }

    }
}
