#region Using Directives

using PRIRORA.NetworkTypes;

#endregion // Using Directives


namespace PRIRORA.AudioEngineLib
{
	public class FunctionGeneratorPlusProcess : MonoProcessBlock, IFunctionGeneratorProcess, IInOutProcess
	{
		#region Class Data

		enum EditorType : int
		{
			nextPropStore = 0,
			syncObjectCache = 1,
			activeManager = 2
		};

		uint pathCache;

		bool idHandle;
		PRIRORA.NetworkTypes.GeneratorFunction captionMap;
		float userDataInitialized;

		uint currentCategory;
		float windowCollection;
		float firstPropStore;
		bool optionsID;

		#endregion // Class Data


		#region Constructors

		public FunctionGeneratorPlusProcess( ISendsToConnections XmlNode, int deviceHeader )
			: base( XmlNode, deviceHeader, 7706, FixedRoutes.GENERATOR_PLUS_START_SLOT )
		{
			Init();
		}

		/// <summary>
		/// Maps the generator function onto the device type code: the 1 kHz and the variable
		/// tone both give activeManager, white noise gives nextPropStore, and every other value gives syncObjectCache.
		/// </summary>
		EditorType CheckPane( PRIRORA.NetworkTypes.GeneratorFunction value )
		{
			if ( value == PRIRORA.NetworkTypes.GeneratorFunction.Generate1KTone || value == PRIRORA.NetworkTypes.GeneratorFunction.GenerateVariableTone )
				return EditorType.activeManager;
			return (value == PRIRORA.NetworkTypes.GeneratorFunction.GenerateWhiteNoise) ? EditorType.nextPropStore : EditorType.syncObjectCache;
		}

		/// <summary>
		/// By default the generator is off, with tone 1, band pass centre 1000, width 2 and the
		/// band pass off.
		/// </summary>
		public sealed override void Init()
		{
			idHandle = false;
			m_inputRoute = FixedRoutes.SILENCE;
			userDataInitialized = 0.0f;
			captionMap = PRIRORA.NetworkTypes.GeneratorFunction.Generate1KTone;
			currentCategory = 1;
			windowCollection = (float)1000.0;
			firstPropStore = (float)2.0;
			optionsID = false;
		}

		public override void ResendMessages( ISendsToConnections XmlNode )
		{
			bool _lock = false;
			try
			{
				System.Threading.Monitor.Enter( m_lock, ref _lock );

				// Generator block 7700; this field order is the wire layout, and the function is
				// sent as the mapped type code, not the raw enum.
				TxMessage pcf = TxMessage.Allocate( 7700, 128 );

				pcf.AddUInt( (uint)Num );

				// Used
				pcf.AddBool( m_used );

				// inState
				pcf.AddBool( idHandle );

				// Input Route
				pcf.AddUInt( (uint)m_inputRoute );

				// Function Type
				pcf.AddUInt( (uint)CheckPane( captionMap ) );

				// Gain
				pcf.AddFloat( userDataInitialized );

				// Actual Tone Frequency
				pcf.AddUInt( currentCategory );

				// Band Pass Centre Frequency
				pcf.AddFloat( windowCollection );

				// Band Pass Width
				pcf.AddFloat( firstPropStore );

				// Band Pass inState
				pcf.AddBool( optionsID );

				// Save...
				XmlNode.SendMessage( pcf, false );
			}
			finally
			{
				if ( _lock )
				{
					System.Threading.Monitor.Exit( m_lock );
				}
			}
		}

		// Call this anytime the type or tone frequency is set. 
		// The block will determine if tone needs to be written, etc.
		private void ClearProcess()
		{
			// A tone frequency is sent only for the two tones: the 1 kHz tone always sends 1000 and the variable tone sends
			// currentCategory. Any other function leaves pathCache as it was and sends nothing.
			if ( captionMap == PRIRORA.NetworkTypes.GeneratorFunction.Generate1KTone || captionMap == PRIRORA.NetworkTypes.GeneratorFunction.GenerateVariableTone )
			{
				// For example, the 1 kHz tone sends 7712 with 1000, while the variable tone of 440 sends 7712
				// with 440.
				pathCache = (captionMap == PRIRORA.NetworkTypes.GeneratorFunction.Generate1KTone) ? 1000u : currentCategory;
				SendUIntMessage( 7712, pathCache );
			}
		}

		#endregion // Constructors


		#region Data Access

		public bool InState
		{
			get { return idHandle; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					idHandle = value;
					SendBoolMessage( 7704, idHandle );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		public PRIRORA.NetworkTypes.GeneratorFunction FunctionType
		{
			get { return captionMap; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					captionMap = value;
					// The tone frequency goes out before the type under 7710, so it is already in
					// place by the time the device receives the new type.
					ClearProcess();
					SendUIntMessage( 7710, (uint)CheckPane( captionMap ) );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		public float Gain
		{
			get { return userDataInitialized; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					userDataInitialized = value;
					SendFloatMessage( 7708, userDataInitialized );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		public uint VariableToneFreqHz
		{
			get { return currentCategory; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					currentCategory = value;
					// Only the tone parameter is updated; if the function is not one of the tones,
					// nothing is sent to the device.
					ClearProcess();
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		#endregion // Data Access


		#region Properties

		public float BandPassCentreFreqHz
		{
			get { return windowCollection; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					windowCollection = value;
					SendFloatMessage( 7714, windowCollection );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		public float BandPassWidthOct
		{
			get { return firstPropStore; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					firstPropStore = value;
					SendFloatMessage( 7716, firstPropStore );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		public bool BandPassInState
		{
			get { return optionsID; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( m_lock, ref _lock );
					optionsID = value;
					SendBoolMessage( 7718, optionsID );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( m_lock );
					}
				}
			}
		}

		#endregion // Properties


		#region Load/Save

		public override bool Check( Connection XmlNode )
		{
			bool ok = CheckBool( XmlNode, 7703, "Generator+ used", m_used );
			ok = (CheckBool( XmlNode, 7705, "Generator+ inState", idHandle ) && ok);
			ok = (CheckUInt( XmlNode, 7707, "Generator+ input route", (uint)m_inputRoute ) && ok);
			ok = (CheckUInt( XmlNode, 7711, "Generator+ function type", (uint)CheckPane( captionMap ) ) && ok);
			ok = (CheckFloat( XmlNode, 7709, "Generator+ gain", userDataInitialized ) && ok);
			// Saves pathCache, which is the last frequency sent, not currentCategory. It stays 0
			// until ClearProcess has run.
			ok = (CheckUInt( XmlNode, 7713, "Generator+ actual tone frequency", pathCache ) && ok);
			ok = (CheckFloat( XmlNode, 7715, "Generator+ band pass centre freq", windowCollection ) && ok);
			ok = (CheckFloat( XmlNode, 7717, "Generator+ band pass width", firstPropStore ) && ok);
			ok = (CheckBool( XmlNode, 7719, "Generator+ band pass inState", optionsID ) && ok);
			return ok;
		}

		#endregion
	}
}
