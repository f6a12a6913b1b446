/*
 * Keeps one amp and cabinet block's settings: eight gain and tone levels, an in state flag, an
 * input route and a sample rate. Each setter stores its value and sends it as one typed message
 * under its own even set ID, both inside m_lock. ResendMessages sends the whole state as one
 * message with ID 4900. Check compares each stored value with a read-back ID and stops at the
 * first mismatch.
 */
namespace PRIRORA.AudioEngineLib
{
	public sealed class AmpCabProcess : MonoProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		/// <summary>
		/// Placeholder sample rate that Init stores, so ResendMessages and Check report 99999.0
		/// until ISampleRateAwareProcess.SampleRate supplies a real rate.
		/// </summary>
		const double lockCache = 99999.0;

		bool containerCollection;

		/// <summary>
		/// The levels in order are pre amp, buzz, punch, crunch, drive, low, high and post gain,
		/// matching the setters that write them and the order of the resend message.
		/// </summary>
		float syncObject, versionCollection, activeFont, firstData, previousData, dataHeader, reasonMap, firstNode;

		double timerInitialized;

		public AmpCabProcess(ISendsToConnections urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, 4906 /* PropIDs.Instrument_AmpSimp */, FixedRoutes.AMP_CAB_START_SLOT)
		{
			// Init runs after the base constructor so every field starts at its default, and it
			// sends no messages itself.
			Init();
		}

		public override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE; // this value is invalid until it's updated from the CONFIGTOOL file
			containerCollection = false;

			// Pre amp and post gain start at 1.0 and the other levels at 0.0; m_used is left as it
			// is.
			syncObject = 1.0f;
			versionCollection = 0.0f;
			activeFont = 0.0f;
			firstData = 0.0f;
			previousData = 0.0f;
			dataHeader = 0.0f;
			reasonMap = 0.0f;

			firstNode = 1.0f;

			timerInitialized = lockCache;
		}

		public override void ResendMessages(ISendsToConnections urlList)
		{
			lock(m_lock)
			{
				// The order of these adds is the message layout, so reordering them changes what
				// the receiver reads.
				TxMessage e = TxMessage.Allocate(4900, 128);

				e.AddInt(Num);
				e.AddBool(m_used);
				e.AddBool(containerCollection);

				e.AddInt(m_inputRoute);

				e.AddFloat(syncObject);
				e.AddFloat(versionCollection);
				e.AddFloat(activeFont);
				e.AddFloat(firstData);
				e.AddFloat(previousData);
				e.AddFloat(dataHeader);
				e.AddFloat(reasonMap);

				e.AddFloat(firstNode);

				e.AddDouble(timerInitialized);

				// Sent while m_lock is held, so no setter can change a field between the adds and
				// the send.
				urlList.SendMessage(e, false);
			}
		}

		public bool InState
		{
			set
			{
				lock(m_lock)
				{
					containerCollection = value;
					// Keeping the send inside the lock makes messages go out in the same order as
					// the field changes.
					SendBoolMessage(4904 /* PropIDs.Instrument_AmpSimp_InState */, containerCollection);
				}
			}
		}

		double ISampleRateAwareProcess.SampleRate
		{
			set
			{
				lock(m_lock)
				{
					timerInitialized = value;
					SendDoubleMessage(4924 /* PropIDs.Instrument_AmpSimp_SampleRate */, timerInitialized);
				}
			}
		}

		public float PreAmp
		{
			set
			{
				lock(m_lock)
				{
					syncObject = value;
					SendFloatMessage(4908 /* PropIDs.Instrument_AmpSimp_PreAmp */, syncObject);
				}
			}
		}

		public float Buzz
		{
			set
			{
				lock(m_lock)
				{
					versionCollection = value;
					SendFloatMessage(4910 /* PropIDs.Instrument_AmpSimp_Buzz */, versionCollection);
				}
			}
		}

		public float Punch
		{
			set
			{
				lock(m_lock)
				{
					activeFont = value;
					SendFloatMessage(4912 /* PropIDs.Instrument_AmpSimp_Punch */, activeFont);
				}
			}
		}

		public float Crunch
		{
			set
			{
				lock(m_lock)
				{
					firstData = value;
					SendFloatMessage(4914 /* PropIDs.Instrument_AmpSimp_Crunch */, firstData);
				}
			}
		}

		public float Drive
		{
			set
			{
				lock(m_lock)
				{
					previousData = value;
					SendFloatMessage(4916 /* PropIDs.Instrument_AmpSimp_Drive */, previousData);
				}
			}
		}

		public float Low
		{
			set
			{
				lock(m_lock)
				{
					dataHeader = value;
					SendFloatMessage(4918 /* PropIDs.Instrument_AmpSimp_Low */, dataHeader);
				}
			}
		}

		public float High
		{
			set
			{
				lock(m_lock)
				{
					reasonMap = value;
					SendFloatMessage(4920 /* PropIDs.Instrument_AmpSimp_High */, reasonMap);
				}
			}
		}

		// gain
		public float PostGain
		{
			set
			{
				lock(m_lock)
				{
					firstNode = value;
					SendFloatMessage(4922 /* PropIDs.Instrument_AmpSimp_PostGain */, firstNode);
				}
			}
		}

		/// <summary>
		/// Unlike the auto gain check, the first call starts the chain directly and later calls
		/// are skipped once one fails.
		/// </summary>
		public override bool Check(Connection urlList)
		{
			// Each read-back ID is its set ID plus one; for example, PreAmp is set at 4908 and
			// checked at 4909.
			bool e = CheckBool(urlList, 4903 /* PropIDs.Instrument_AmpSimp_Used */, "Amp Cab used", m_used);
			e = e && CheckBool(urlList, 4905 /* PropIDs.Instrument_AmpSimp_InState */, "Amp Cab in state", containerCollection);
			e = e && CheckInt(urlList, 4907 /* PropIDs.Instrument_AmpSimp_InputRoute */, "Amp Cab input route", m_inputRoute);

			e = e && CheckFloat(urlList, 4909 /* PropIDs.Instrument_AmpSimp_PreAmp */, "Amp Cab pre amp", syncObject);
			e = e && CheckFloat(urlList, 4911 /* PropIDs.Instrument_AmpSimp_Buzz */, "Amp Cab buzz", versionCollection);
			e = e && CheckFloat(urlList, 4913 /* PropIDs.Instrument_AmpSimp_Punch */, "Amp Cab punch", activeFont);
			e = e && CheckFloat(urlList, 4915 /* PropIDs.Instrument_AmpSimp_Crunch */, "Amp Cab crunch", firstData);
			e = e && CheckFloat(urlList, 4917 /* PropIDs.Instrument_AmpSimp_Drive */, "Amp Cab drive", previousData);
			e = e && CheckFloat(urlList, 4919 /* PropIDs.Instrument_AmpSimp_Low */, "Amp Cab low", dataHeader);
			e = e && CheckFloat(urlList, 4921 /* PropIDs.Instrument_AmpSimp_High */, "Amp Cab high", reasonMap);

			e = e && CheckFloat(urlList, 4923 /* PropIDs.Instrument_AmpSimp_PostGain */, "Amp Cab post gain", firstNode);

			// The sample rate is checked last, after all gain and tone values.
			e = e && CheckDouble(urlList, 4925 /* PropIDs.Instrument_AmpSimp_SampleRate */, "Amp Cab sample rate", timerInitialized);

			return e;
		}
	}
}
