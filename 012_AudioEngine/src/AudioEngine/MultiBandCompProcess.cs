/*
 * Holds the control-side state of a three-band compressor block and sends each change to its
 * connections as a coded message. BandSettings keeps one band's eight values, and
 * MultiBandCompProcess keeps a list of three of them plus routing, groups, crossover frequencies,
 * solo band and key-source choice. Every setter takes m_lock, stores the value and then sends it,
 * so the stored state and the outgoing message order stay in step across threads. ResendMessages
 * packs the whole state into one message. Check compares each value against the connection using
 * the code one above the matching setter's code.
 */
using System.Collections.Generic;

namespace AudioEngine
{
	/// <summary>
	/// Per-band parameter holder; the constructor calls Reset so a fresh instance and one restored
	/// by Init start from the same defaults.
	/// </summary>
	internal class BandSettings
	{
		public BandSettings()
		{
			Reset();
		}

		public float Threshold
		{
			get { return m_threshold; }
			set { m_threshold = value; }
		}

		public float Ratio
		{
			get { return m_ratio; }
			set { m_ratio = value; }
		}

		public float Attack
		{
			get { return m_attack; }
			set { m_attack = value; }
		}

		public float Release
		{
			get { return m_release; }
			set { m_release = value; }
		}

		public float Knee1
		{
			get { return m_knee1; }
			set { m_knee1 = value; }
		}

		public float Knee2
		{
			get { return m_knee2; }
			set { m_knee2 = value; }
		}

		public float MaxGR
		{
			get { return m_maxGR; }
			set { m_maxGR = value; }
		}

		public float MakeUp
		{
			get { return m_makeUp; }
			set { m_makeUp = value; }
		}

		/// <summary>
		/// Defaults used by both construction and Init; ratio starts at 1.01, attack and release at
		/// 0.5, and every other value at zero.
		/// </summary>
		public void Reset()
		{
			m_threshold = 0f;
			m_ratio = 1.01f;
			m_attack = 0.5f;
			m_release = 0.5f;
			m_knee1 = 0f;
			m_knee2 = 0f;
			m_maxGR = 0f;
			m_makeUp = 0f;
		}

		private float m_threshold;
		private float m_ratio;
		private float m_attack;
		private float m_release;
		private float m_knee1;
		private float m_knee2;
		private float m_maxGR;
		private float m_makeUp;
	};
}

namespace PRIRORA.AudioEngineLib
{
	public sealed class MultiBandCompProcess : MeteredProcessBlock, IInOutProcess, IFormattableProcess
	{
		/// <summary>
		/// Sizes the band list and drives every per-band loop; band indices passed to the setters
		/// must be 0 to 2, or the list indexer throws before any message is sent.
		/// </summary>
		public const int NumBands = 3;

		public MultiBandCompProcess( ISendsToConnections connections, int compNum )
		  : base( connections, compNum, CreateMeterIds( compNum ) )
		{
			// The bands must exist before Init runs, because Init calls Reset on each list entry
			// and would throw on an empty list.
			for ( int band = 0; band < NumBands; band++ )
				m_bandsConfiguration.Add( new global::AudioEngine.BandSettings() );

			// One route message code serves both inputs: index 0 carries the main route and index
			// 1 carries the effective key route.
			m_inputRouteMessageCode = 4406;
			m_outputStartSlot = FixedRoutes.MULTI_BAND_COMP_START_SLOT;
			m_scOutputStartSlot = FixedRoutes.MULTI_BAND_COMP_SC_START_SLOT;

			Init();
		}

		/// <summary>
		/// Gives each block three consecutive compressor meter ids, for example compNum 2 yields 6,
		/// 7 and 8; the literal 3 matches NumBands.
		/// </summary>
		private static List<MeterID> CreateMeterIds( int compNum )
		{
			List<MeterID> retval = new List<MeterID>();
			int start = compNum * 3;
			for ( int i = 0; i < 3; i++ )
			{
				retval.Add( new MeterID( MeterType.MultiBandComp, ( start + i ) ) );
			}
			return retval;
		}

		/// <summary>
		/// Restores defaults without sending anything; the read and write groups default to the
		/// block number, and a listen band of -1 is the pre-filter, no-solo setting.
		/// </summary>
		public override void Init()
		{
			m_mainInputRoute = FixedRoutes.SILENCE;
			m_sidechainInputRoute = FixedRoutes.SILENCE;

			m_readGroup = ( uint )Num;
			m_writeGroup = ( uint )Num;
			m_inState = false;

			m_lowFreq = 0.1f;
			m_highFreq = 0.4f;

			m_scListenBand = -1;

			m_useExternalKey = false;

			for ( int band = 0; band < NumBands; band++ )
			{
				m_bandsConfiguration[band].Reset();
			}
		}

		public override void ResendMessages( ISendsToConnections connectionsForResend )
		{
			lock ( m_lock )
			{
				// Field order here is the layout the receiver reads, so adding or reordering
				// fields changes the message format.
				TxMessage connectionMessage = TxMessage.Allocate( 4400, 130 );

				connectionMessage.AddInt( Num );
				connectionMessage.AddBool( m_used );

				connectionMessage.AddBool( m_inState );
				connectionMessage.AddInt( m_mainInputRoute );
				// Sends the effective key route, which is the main route unless an external key is
				// selected.
				connectionMessage.AddInt( GetKeyInputRoute() );
				connectionMessage.AddUInt( m_readGroup );
				connectionMessage.AddUInt( m_writeGroup );

				connectionMessage.AddFloat( m_lowFreq );
				connectionMessage.AddFloat( m_highFreq );

				connectionMessage.AddInt( m_scListenBand );

				for ( int band = 0; band < NumBands; band++ )
				{
					connectionMessage.AddFloat( m_bandsConfiguration[band].Threshold );
					connectionMessage.AddFloat( m_bandsConfiguration[band].Ratio );
					connectionMessage.AddFloat( m_bandsConfiguration[band].Attack );
					connectionMessage.AddFloat( m_bandsConfiguration[band].Release );
					connectionMessage.AddFloat( m_bandsConfiguration[band].Knee1 );
					connectionMessage.AddFloat( m_bandsConfiguration[band].Knee2 );
					connectionMessage.AddFloat( m_bandsConfiguration[band].MaxGR );
					connectionMessage.AddFloat( m_bandsConfiguration[band].MakeUp );
				}

				connectionsForResend.SendMessage( connectionMessage, false );
			}
		}


		// IInOutProcess
		public override int NumInputs
		{
			get { return 2; }
		}
		public override int NumOutputs
		{
			get { return 2; }
		}
		/// <summary>
		/// The key route follows the main route when no external key is used, so a main-route
		/// change also resends the key. A sidechain route set while the external key is off is only
		/// stored, and goes out once UseExternalKey is set true. Indices other than 0 and 1 are
		/// ignored.
		/// </summary>
		public override void SetInputRoute( int input, int route )
		{
			lock ( m_lock )
			{
				if ( input == 0 )
				{
					m_mainInputRoute = route;
					SendIntIntMessage( m_inputRouteMessageCode, 0, m_mainInputRoute );
					if ( !m_useExternalKey ) SendKeyInputRoute();
				}
				else if ( input == 1 )
				{
					m_sidechainInputRoute = route;
					if ( m_useExternalKey ) SendKeyInputRoute();
				}
			}
		}

		/// <summary>
		/// Unknown input indices report SILENCE rather than throwing.
		/// </summary>
		public override int GetInputRoute( int input )
		{
			int retval = FixedRoutes.SILENCE;
			lock ( m_lock )
			{
				if ( input == 0 )
				{
					retval = m_mainInputRoute;
				}
				else if ( input == 1 )
				{
					retval = m_sidechainInputRoute;
				}
			}
			return retval;
		}
		public override int GetOutputSlot( int output )
		{
			// Output 0 maps to the main slot range and any other value to the sidechain range; for
			// example, Num 1 with output 1 gives MULTI_BAND_COMP_SC_START_SLOT + 1.
			return ( output == 0 ? m_outputStartSlot : m_scOutputStartSlot ) + Num;
		}
		private int GetKeyInputRoute()
		{
			return m_useExternalKey ? m_sidechainInputRoute : m_mainInputRoute;
		}

		private void SendKeyInputRoute()
		{
			// Callers already hold m_lock here, and C# lock is re-entrant on the same thread, so
			// the nested lock does not block.
			lock ( m_lock )
			{
				SendIntIntMessage( m_inputRouteMessageCode, 1, GetKeyInputRoute() );
			}
		}

		public bool InState
		{
			set
			{
				lock ( m_lock )
				{
					m_inState = value;
					SendBoolMessage( 4404, m_inState );
				}
			}
		}

		public uint ReadGroup
		{
			set
			{
				lock ( m_lock )
				{
					m_readGroup = value;
					SendUIntMessage( 4428, m_readGroup );
				}
			}
		}
		public uint WriteGroup
		{
			set
			{
				lock ( m_lock )
				{
					m_writeGroup = value;
					SendUIntMessage( 4430, m_writeGroup );
				}
			}
		}
		public float LowFreq
		{
			set
			{
				lock ( m_lock )
				{
					m_lowFreq = value;
					SendFloatMessage( 4408, m_lowFreq );
				}
			}
		}
		public float HighFreq
		{
			set
			{
				lock ( m_lock )
				{
					m_highFreq = value;
					SendFloatMessage( 4410, m_highFreq );
				}
			}
		}

		/// <summary>
		/// Maps the solo choice to a band index; an enum value not listed leaves the listen band
		/// unchanged.
		/// </summary>
		public void SetSoloSource( NetworkTypes.MultiBandCompSoloSource soloSource )
		{
			switch ( soloSource )
			{
				case NetworkTypes.MultiBandCompSoloSource.PreFilter:
					ScListenBand = -1;	// disable solo monitoring
					break;
				case NetworkTypes.MultiBandCompSoloSource.Low:
					ScListenBand = 0;	// LF band solo
					break;
				case NetworkTypes.MultiBandCompSoloSource.Mid:
					ScListenBand = 1;	// MF band solo
					break;
				case NetworkTypes.MultiBandCompSoloSource.High:
					ScListenBand = 2;	// HF band solo
					break;
			}
		}

		public int ScListenBand
		{
			set
			{
				lock ( m_lock )
				{
					m_scListenBand = value;
					SendIntMessage( 4432, m_scListenBand );
				}
			}
		}

		public bool UseExternalKey
		{
			set
			{
				lock ( m_lock )
				{
					m_useExternalKey = value;
					// Switching the key source immediately resends the key route, flipping it
					// between the sidechain and the main input.
					SendKeyInputRoute();
				}
			}
		}

		/// <summary>
		/// Band setters share one pattern: they store the value and then send the band index with
		/// it, using codes 4412 to 4426 in steps of two.
		/// </summary>
		public void SetThreshold( int band, float threshold )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Threshold = threshold;
				SendIntFloatMessage( 4412, band, m_bandsConfiguration[band].Threshold );
			}
		}

		public void SetRatio( int band, float ratio )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Ratio = ratio;
				SendIntFloatMessage( 4414, band, m_bandsConfiguration[band].Ratio );
			}
		}

		public void SetAttack( int band, float attack )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Attack = attack;
				SendIntFloatMessage( 4416, band, m_bandsConfiguration[band].Attack );
			}
		}

		public void SetRelease( int band, float release )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Release = release;
				SendIntFloatMessage( 4418, band, m_bandsConfiguration[band].Release );
			}
		}

		public void SetKnee1( int band, float knee1 )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Knee1 = knee1;
				SendIntFloatMessage( 4420, band, m_bandsConfiguration[band].Knee1 );
			}
		}

		public void SetKnee2( int band, float knee2 )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].Knee2 = knee2;
				SendIntFloatMessage( 4422, band, m_bandsConfiguration[band].Knee2 );
			}
		}

		public void SetMaxGR( int band, float maxGR )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].MaxGR = maxGR;
				SendIntFloatMessage( 4424, band, m_bandsConfiguration[band].MaxGR );
			}
		}

		public void SetMakeUp( int band, float makeUp )
		{
			lock ( m_lock )
			{
				m_bandsConfiguration[band].MakeUp = makeUp;
				SendIntFloatMessage( 4426, band, m_bandsConfiguration[band].MakeUp );
			}
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first mismatch, so later Check calls are skipped once
		/// one fails.
		/// </summary>
		public override bool Check( Connection connection )
		{
			bool retval = true;

			retval = retval && CheckBool( connection, 4403, "Multi-Band Comp used", m_used );
			retval = retval && CheckBool( connection, 4405, "Multi-Band Comp inState", m_inState );
			retval = retval && CheckSIntIntInt( connection, 4407, "Multi-Band Comp main input route", 0, 0, m_mainInputRoute );
			// Compares against the effective key route, matching what SetInputRoute,
			// UseExternalKey and ResendMessages send.
			retval = retval && CheckSIntIntInt( connection, 4407, "Multi-Band Comp sidechain input route", 1, 1, GetKeyInputRoute() );
			retval = retval && CheckUInt( connection, 4429, "Multi-Band Comp read group", m_readGroup );
			retval = retval && CheckUInt( connection, 4431, "Multi-Band Comp write group", m_writeGroup );
			retval = retval && CheckFloat( connection, 4409, "Multi-Band Comp low freq", m_lowFreq );
			retval = retval && CheckFloat( connection, 4411, "Multi-Band Comp high freq", m_highFreq );
			retval = retval && CheckInt( connection, 4433, "Multi-Band Comp sc listen band", m_scListenBand );

			for ( int band = 0; band < NumBands; band++ )
			{
				retval = retval && CheckSIntIntFloat( connection, 4413, "Multi-Band Comp threshold", band, band, m_bandsConfiguration[band].Threshold );
				retval = retval && CheckSIntIntFloat( connection, 4415, "Multi-Band Comp ratio", band, band, m_bandsConfiguration[band].Ratio );
				retval = retval && CheckSIntIntFloat( connection, 4417, "Multi-Band Comp attack", band, band, m_bandsConfiguration[band].Attack );
				retval = retval && CheckSIntIntFloat( connection, 4419, "Multi-Band Comp release", band, band, m_bandsConfiguration[band].Release );
				retval = retval && CheckSIntIntFloat( connection, 4421, "Multi-Band Comp knee1", band, band, m_bandsConfiguration[band].Knee1 );
				retval = retval && CheckSIntIntFloat( connection, 4423, "Multi-Band Comp knee2", band, band, m_bandsConfiguration[band].Knee2 );
				retval = retval && CheckSIntIntFloat( connection, 4425, "Multi-Band Comp maxGR", band, band, m_bandsConfiguration[band].MaxGR );
				retval = retval && CheckSIntIntFloat( connection, 4427, "Multi-Band Comp make-up", band, band, m_bandsConfiguration[band].MakeUp );
			}
			return retval;
		}
		private readonly int m_inputRouteMessageCode;
		private readonly int m_outputStartSlot;
		private readonly int m_scOutputStartSlot;

		private readonly List<global::AudioEngine.BandSettings> m_bandsConfiguration = new List<global::AudioEngine.BandSettings>();

		private int m_mainInputRoute;
		/// <summary>
		/// Kept even while the main input is used as the key, so turning the external key on
		/// restores it.
		/// </summary>
		private int m_sidechainInputRoute;
		private uint m_readGroup;
		private uint m_writeGroup;
		private bool m_inState;
		private float m_lowFreq;
		private float m_highFreq;
		private int m_scListenBand;
		private bool m_useExternalKey;
	}
}
