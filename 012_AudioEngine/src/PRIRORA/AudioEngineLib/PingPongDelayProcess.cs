/*
 * Keeps a local copy of a stereo ping-pong delay's settings, with separate left and right input
 * routes. Setters store a float or bool under m_lock and send it with a fixed code. ResendMessages
 * packs everything into one message, and Check compares each stored value using the code one above
 * its setter's.
 */
namespace PRIRORA.AudioEngineLib
{
    public sealed class PingPongDelayProcess : StereoProcessBlock, IInOutProcess
    {
        /// <summary>
        /// The base receives 6606 as the input-route code, and Check reads the routes back with
        /// 6607.
        /// </summary>
        public PingPongDelayProcess(ISendsToConnections connections, int num)
            : base(connections, num, 6606, FixedRoutes.PING_PONG_START_SLOT)
        {
            Init();
        }

        private bool inState;
        private float mix;
        private float delayTime;
        /// <summary>
        /// delayTimeOffset has its own code (6614) and its own place after delayTime in the resend
        /// message.
        /// </summary>
        private float delayTimeOffset;
        private float feedback;
        private float width;
        private bool lrFlip;

        /// <summary>
        /// Sets both routes to silence and every parameter to zero or false.
        /// </summary>
        public override void Init()
        {
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;

            this.inState = false;
            this.mix = 0f;
            this.delayTime = 0f;
            this.delayTimeOffset = 0f;
            this.feedback = 0f;
            this.width = 0f;
            this.lrFlip = false;
        }

        /// <summary>
        /// The Add order is the message layout: number, used, inState, left route, right route,
        /// mix, delay time, offset, feedback, width and LR flip.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage msg = TxMessage.Allocate(6600, 128);
                msg.AddInt(Num);
                msg.AddBool(m_used);
                msg.AddBool(this.inState);
                msg.AddInt(m_inputRoute[0]);
                msg.AddInt(m_inputRoute[1]);
                msg.AddFloat(this.mix);
                msg.AddFloat(this.delayTime);
                msg.AddFloat(this.delayTimeOffset);
                msg.AddFloat(this.feedback);
                msg.AddFloat(this.width);
                msg.AddBool(this.lrFlip);

                connectionsForResend.SendMessage(msg, false);
            }
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    this.inState = value;
                    SendBoolMessage(6604, this.inState);
                }
            }
        }

        public float Mix
        {
            set
            {
                lock (m_lock)
                {
                    this.mix = value;
                    SendFloatMessage(6608, this.mix);
                }
            }
        }

        public float DelayTime
        {
            set
            {
                lock (m_lock)
                {
                    this.delayTime = value;
                    SendFloatMessage(6610, this.delayTime);
                }
            }
        }

        public float DelayTimeOffset
        {
            set
            {
                lock (m_lock)
                {
                    this.delayTimeOffset = value;
                    SendFloatMessage(6614, this.delayTimeOffset);
                }
            }
        }

        public float Feedback
        {
            set
            {
                lock (m_lock)
                {
                    this.feedback = value;
                    SendFloatMessage(6612, this.feedback);
                }
            }
        }

        public float Width
        {
            set
            {
                lock (m_lock)
                {
                    this.width = value;
                    SendFloatMessage(6616, this.width);
                }
            }
        }

        public bool LRFlip
        {
            set
            {
                lock (m_lock)
                {
                    this.lrFlip = value;
                    SendBoolMessage(6618, this.lrFlip);
                }
            }
        }

        /// <summary>
        /// Both input routes use code 6607 and are told apart by index 0 for left and 1 for right,
        /// each passed in both index arguments. The &amp;&amp; chain stops at the first mismatch.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return
                CheckBool(connection, 6603, "Ping Pong Delay used", m_used) &&
                CheckBool(connection, 6605, "Ping Pong Delay inState", this.inState) &&
                CheckSIntIntInt(connection, 6607, "Ping Pong Delay inputL", 0, 0, m_inputRoute[0]) &&
                CheckSIntIntInt(connection, 6607, "Ping Pong Delay inputR", 1, 1, m_inputRoute[1]) &&
                CheckFloat(connection, 6609, "Ping Pong mix", this.mix) &&
                CheckFloat(connection, 6611, "Ping Pong delayTime", this.delayTime) &&
                CheckFloat(connection, 6615, "Ping Pong delayOffset", this.delayTimeOffset) &&
                CheckFloat(connection, 6613, "Ping Pong feedback", this.feedback) &&
                CheckFloat(connection, 6617, "Ping Pong width", this.width) &&
                CheckBool(connection, 6619, "Ping Pong Delay lrFlip", this.lrFlip);
        }
    }
}
