/*
 * Holds the control-side state of a six-leg monitoring block: per-leg input routes and mutes,
 * left/right/LFE leg indices, folddown gains to left and right, and bass-management crossover,
 * level and filter orders. Inversion, mono and left-right reverse flags are read through inherited
 * members. Each setter takes m_lock, stores the value and sends its own coded message.
 * ResendMessages packs the full state into one message, and Check compares each value against the
 * connection, stopping at the first mismatch.
 */
namespace PRIRORA.AudioEngineLib
{
	public sealed class MultiFormatMonitoringProcess : FormatMonitoringProcess
	{
		/// <summary>
		/// Sizes every per-leg array; the loops in Init, the gain setters and Check use a literal
		/// 6, so the two must stay equal.
		/// </summary>
		public const int MaxFormatSize = 6;

		public MultiFormatMonitoringProcess( ISendsToConnections connections, int blockNum )
		  : base( connections, blockNum, 6804, 6810, 6812, 6814, 6816, 6818 )
		{
			Init();
		}

		/// <summary>
		/// Local defaults are set before base.Init; the level gain is linear, so 1.0 is unity, and
		/// both filter orders start at 2.
		/// </summary>
		public override void Init()
		{
			for ( int i = 0; i < 6; ++i )
			{
				m_inputRoute[i] = FixedRoutes.SILENCE;
				crossGains[i] = 0.0f;
				leftRightGains[i] = 0.0f;
				mute[i] = false;
			}

			m_lpOrder = 2u;
			m_hpOrder = 2u;
			legIndex[0] = 0;
			legIndex[1] = 1;
			legIndex[2] = 2;
			folddownState = false;
			crossoverW0 = 0.5f;
			levelGain = 1.0f;           // 0 db
			bassManState = false;

			base.Init();
		}

		public override void ResendMessages( ISendsToConnections connectionsForResend )
		{
			lock ( m_lock )
			{
				// The capacity grows with the array lengths; with the current sizes it is 41 + 3*4
				// + 6*4 + 6*4 + 18 + 6 = 125. Field order below is the layout the receiver reads.
				TxMessage connectionMessage = TxMessage.Allocate( 6800, 41 + legIndex.Length * 4 + crossGains.Length * 4 + leftRightGains.Length * 4 + 18 + mute.Length );
				connectionMessage.AddUInt( ( uint )Num );
				connectionMessage.AddBool( m_used );
				connectionMessage.AddBool( InState );
				for ( int i = 0; i < NumInputs; ++i )
					connectionMessage.AddUInt( ( uint )m_inputRoute[i] );
				connectionMessage.AddBool( InvertLeft );
				connectionMessage.AddBool( MonoState );
				connectionMessage.AddUInt( ( uint )MonoFrom );
				connectionMessage.AddUInt( ( uint )MonoTo );
				connectionMessage.AddBool( LeftRightReverse );
				foreach ( uint index in legIndex )
					connectionMessage.AddUInt( index );
				foreach ( float gain in crossGains )
					connectionMessage.AddFloat( gain );
				foreach ( float gain in leftRightGains )
					connectionMessage.AddFloat( gain );
				connectionMessage.AddBool( folddownState );
				connectionMessage.AddFloat( crossoverW0 );
				connectionMessage.AddFloat( levelGain );
				connectionMessage.AddUInt( m_lpOrder );
				connectionMessage.AddUInt( m_hpOrder );
				connectionMessage.AddBool( bassManState );
				foreach ( bool state in mute )
					connectionMessage.AddBool( state );
				connectionsForResend.SendMessage( connectionMessage, false );
			}
		}

		public override int NumOutputs
		{
			get
			{
				// returns output count for all format modes
				return 6;
			}
		}
		public override int NumInputs
		{
			get
			{
				// returns input count for all format modes
				return 6;
			}
		}

		/// <summary>
		/// The input index goes straight into the array, so a value outside 0 to 5 throws before
		/// any message is sent.
		/// </summary>
		public override void SetInputRoute( int input, int route )
		{
			lock ( m_lock )
			{
				m_inputRoute[input] = route;
				SendIntIntMessage( 6806, input, m_inputRoute[input] );
			}
		}
		public override int GetInputRoute( int input )
		{
			int inputRoute;
			lock ( m_lock )
			{
				inputRoute = m_inputRoute[input];
			}
			return inputRoute;
		}

		public override int GetOutputSlot( int output )
		{
			// Each block owns six consecutive slots; for example, Num 2 with output 3 gives
			// MULTI_FORMAT_MONITOR_START_SLOT + 12 + 3.
			return FixedRoutes.MULTI_FORMAT_MONITOR_START_SLOT + NumOutputs * Num + output;
		}

		public void SetLeftRightLfeLegIndices( uint left, uint right, uint lfe )
		{
			lock ( m_lock )
			{
				legIndex[0] = left;
				legIndex[1] = right;
				legIndex[2] = lfe;
				// All three indices go out in one array message, so the receiver always sees a
				// consistent set.
				SendUIntArrayMessage( 6808, legIndex );
			}
		}

		public void SetFolddownToLGain( float[] gains )
		{
			lock ( m_lock )
			{
				// Copies values instead of keeping the caller's array. An array shorter than six
				// throws partway through, leaving earlier entries changed and nothing sent;
				// entries past six are ignored.
				for ( int i = 0; i < 6; ++i )
					crossGains[i] = gains[i];
				SendFloatArrayMessage( 6820, crossGains );
			}
		}

		public void SetFolddownToRGain( float[] gains )
		{
			lock ( m_lock )
			{
				// Same copying rule as the left gains: a short array throws after a partial
				// update, and extra entries are ignored.
				for ( int i = 0; i < 6; ++i )
					leftRightGains[i] = gains[i];
				SendFloatArrayMessage( 6822, leftRightGains );
			}
		}

		public bool FolddownState
		{
			set
			{
				lock ( m_lock )
				{
					folddownState = value;
					SendBoolMessage( 6824, folddownState );
				}
			}
		}
		public float BassManCrossoverW0
		{
			set
			{
				lock ( m_lock )
				{
					crossoverW0 = value;
					SendFloatMessage( 6826, crossoverW0 );
				}
			}
		}
		public float BassManLevelGain
		{
			set
			{
				lock ( m_lock )
				{
					levelGain = value;
					SendFloatMessage( 6828, levelGain );
				}
			}
		}

		public NetworkTypes.BassManagementFilterOrder BassManLpOrder
		{
			set
			{
				lock ( m_lock )
				{
					// Three maps to 3, the enum's default value maps to 2, and any other value
					// maps to 4.
					m_lpOrder = value == NetworkTypes.BassManagementFilterOrder.Three ? 3u : value == default( NetworkTypes.BassManagementFilterOrder ) ? 2u : 4u;
					SendUIntMessage( 6830, m_lpOrder );
				}
			}
		}
		public NetworkTypes.BassManagementFilterOrder BassManHpOrder
		{
			set
			{
				lock ( m_lock )
				{
					m_hpOrder = value == NetworkTypes.BassManagementFilterOrder.Three ? 3u : value == default( NetworkTypes.BassManagementFilterOrder ) ? 2u : 4u;
					SendUIntMessage( 6832, m_hpOrder );
				}
			}
		}

		public bool BassManState
		{
			set
			{
				lock ( m_lock )
				{
					bassManState = value;
					SendBoolMessage( 6834, bassManState );
				}
			}
		}

		public void SetMute( int leg, bool state )
		{
			lock ( m_lock )
			{
				// Leg indices outside 0 to 5 throw before the message is sent.
				mute[leg] = state;
				SendIntBoolMessage( 6836, leg, mute[leg] );
			}
		}


		public override bool Check( Connection connection )
		{
			bool retval = CheckBool( connection, 6803, "Multi Format Monitor used", m_used );
			retval = retval && CheckBool( connection, 6805, "Multi Format Monitor inState", InState );

			for ( int i = 0; i < 6; ++i )
			{
				// Each leg checks its route and then its mute; the mute reply code 6837 is one
				// above the SetMute code.
				retval = retval && CheckSIntIntInt( connection, 6807, "Multi Format Monitor leg " + i + " inputRoute", i, i, m_inputRoute[i] );
				retval = retval && CheckSIntIntBool( connection, 6837, "Multi Format Monitor leg " + i + " mute", i, i, mute[i] );
			}
			retval = retval && CheckUInt( connection, 6831, "Multi Format Monitor lpOrder", m_lpOrder );
			retval = retval && CheckUInt( connection, 6833, "Multi Format Monitor hpOrder", m_hpOrder );
			retval = retval && CheckBool( connection, 6825, "Multi Format Monitor folddownState", folddownState );
			retval = retval && CheckBool( connection, 6811, "Multi Format Monitor invertLeft", InvertLeft );
			retval = retval && CheckBool( connection, 6813, "Multi Format Monitor monoState", MonoState );
			retval = retval && CheckUInt( connection, 6815, "Multi Format Monitor monoFrom", ( uint )MonoFrom );
			retval = retval && CheckUInt( connection, 6817, "Multi Format Monitor monoTo", ( uint )MonoTo );
			retval = retval && CheckBool( connection, 6819, "Multi Format Monitor leftRightReverse", LeftRightReverse );
			retval = retval && CheckUIntArray( connection, 6809, "Multi Format Monitor leftRightLfeLegIndex", legIndex );
			retval = retval && CheckFloatArray( connection, 6821, "Multi Format Monitor folddownToL", crossGains );
			retval = retval && CheckFloatArray( connection, 6823, "Multi Format Monitor folddownToR", leftRightGains );
			retval = retval && CheckFloat( connection, 6827, "Multi Format Monitor crossoverW0", crossoverW0 );
			retval = retval && CheckFloat( connection, 6829, "Multi Format Monitor levelGain", levelGain );
			return retval && CheckBool( connection, 6835, "Multi Format Monitor bassManState", bassManState );
		}

		private readonly int[] m_inputRoute = new int[MaxFormatSize];

		private readonly uint[] legIndex = new uint[3];			// 0 - Left, 1 - Right, 2 - LFE
		private readonly float[] crossGains = new float[MaxFormatSize];		// Left folddown gains
		private readonly float[] leftRightGains = new float[MaxFormatSize];	// Right folddown gains
		private bool folddownState;					// Folddown on/off

		// Bass Management Filters
		private float crossoverW0;
		private float levelGain;	//Linear gain.
		/// <summary>
		/// The orders are stored as the numbers 2, 3 or 4 rather than enum values, and are sent and
		/// checked in that form.
		/// </summary>
		private uint m_lpOrder;
		private uint m_hpOrder;
		private bool bassManState;

		private readonly bool[] mute = new bool[MaxFormatSize];
	}
}
