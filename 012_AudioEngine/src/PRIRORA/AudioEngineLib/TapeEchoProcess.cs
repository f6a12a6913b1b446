/*
 * Keeps one tape echo block's settings and mirrors each change to the connected processor. Each
 * setter stores its value under m_lock and sends it with an even code from 5104 to 5122.
 * ResendMessages sends all of them under 5100, and Check reads each back with the next odd code.
 * The base receives the 5106 input route set code.
 */
namespace PRIRORA.AudioEngineLib
{
	public class TapeEchoProcess : MonoProcessBlock, IInOutProcess
	{
		/// <summary>
		/// Output gain is the only setting whose default is not zero.
		/// </summary>
		bool m_inState;	   // false
        float m_delay;	   // 0
        float m_repeats;   // 0
        float m_bass;      // 0
        float m_treble;	   // 0
        float m_mix;	   // 0
        float m_wowAndFlutter;  // 0
        float m_drive;			// 0
        float m_outputGain;		// 1

		public TapeEchoProcess(ISendsToConnections connections, int num) :
			base(connections, num, 5106, FixedRoutes.TAPE_ECHO_START_SLOT)
		{
			// Init is not sealed, so an override in a derived class would run here, before that
			// class's constructor body.
			Init();
		}

        /// <summary>
        /// Resets the cache only; ResendMessages is what pushes the defaults to the connection.
        /// </summary>
        public override void Init() // initialize to defaults
        {
            m_inputRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_delay = 0;
            m_repeats = 0;
			m_bass = 0;
            m_treble = 0;
            m_mix = 0;
			m_wowAndFlutter = 0;
            m_drive = 0;
            m_outputGain = 1;
		}

        public override void ResendMessages(ISendsToConnections connectionsForResend)  //  send msgs to 
        {
			lock (m_lock)
			{
                // Layout: number, used, inState, route, then the eight floats in field order.
                TxMessage msgOut = TxMessage.Allocate(5100, 128);
                msgOut.AddInt(Num);
                msgOut.AddBool(m_used);
                msgOut.AddBool(m_inState);
                msgOut.AddInt(m_inputRoute);
                msgOut.AddFloat(m_delay);
                msgOut.AddFloat(m_repeats);
                msgOut.AddFloat(m_bass);
                msgOut.AddFloat(m_treble);
                msgOut.AddFloat(m_mix);
                msgOut.AddFloat(m_wowAndFlutter);
                msgOut.AddFloat(m_drive);
                msgOut.AddFloat(m_outputGain);
                connectionsForResend.SendMessage(msgOut, false);
			}
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    // Stored and sent inside one lock, so concurrent setters send in the order
                    // they stored.
                    m_inState = value;
                    SendBoolMessage(5104, m_inState);
                }
            }
        }

        public float Delay
        {
            set
            {
                lock (m_lock)
                {
                    // Values are stored and sent as given; no clamping happens here.
                    m_delay  = value;
                    SendFloatMessage(5108, m_delay);
                }
            }
        }

		public float Repeats
        {
            set
            {
                lock (m_lock)
                {
                    m_repeats = value;
                    SendFloatMessage(5110, m_repeats);
				}
            }
        }

        public float Bass
        {
            set
            {
                lock (m_lock)
                {
                    m_bass = value;
                    SendFloatMessage(5112, m_bass);
				}
            }
        }

        public float Treble
        {
            set
            {
                lock (m_lock)
                {
                    m_treble = value;
					SendFloatMessage(5114, m_treble);
				}
            }
        }

        public float Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
					SendFloatMessage(5116, m_mix);
				}
            }
        }

        public float WowAndFlutter
        {
            set
            {
                lock (m_lock)
                {
                    m_wowAndFlutter = value;
                    SendFloatMessage(5118, m_wowAndFlutter);
				}
            }
        }

        public float Drive
        {
            set
            {
                lock (m_lock)
                {
                    m_drive = value;
                    SendFloatMessage(5120, m_drive);
				}
            }
        }

        public float OutputGain
        {
            set
            {
                lock (m_lock)
                {
                    m_outputGain = value;
                    SendFloatMessage(5122, m_outputGain);
				}
            }
        }

		/// <summary>
		/// Stops at the first mismatch. The result is true only when all eleven values read back
		/// equal the cache.
		/// </summary>
		public override bool Check(Connection connection)
        {
            bool retVal = true;
            retVal = retVal && CheckBool(connection, 5103, "Tape Echo used", m_used);
            retVal = retVal && CheckBool(connection, 5105, "Tape Echo in state", m_inState);
            retVal = retVal && CheckInt(connection, 5107, "Tape Echo input route", m_inputRoute);
            retVal = retVal && CheckFloat(connection, 5109, "Tape Echo delay", m_delay);
            retVal = retVal && CheckFloat(connection, 5111, "Tape Echo repeats", m_repeats);
			retVal = retVal && CheckFloat(connection, 5113, "Tape Echo bass", m_bass);
			retVal = retVal && CheckFloat(connection, 5115, "Tape Echo treble", m_treble);
            retVal = retVal && CheckFloat(connection, 5117, "Tape Echo mix", m_mix);
            retVal = retVal && CheckFloat(connection, 5119, "Tape Echo wow and flutter", m_wowAndFlutter);
            retVal = retVal && CheckFloat(connection, 5121, "Tape Echo drive", m_drive);
            retVal = retVal && CheckFloat(connection, 5123, "Tape Echo output gain", m_outputGain);
			return retVal;
        }
    }
}
