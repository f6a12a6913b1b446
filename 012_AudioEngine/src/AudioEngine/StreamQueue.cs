#region Using Directives

using AudioEngine;

using PRIRORA.NetworkTypes;
using PRIRORA.Assigner;

using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	public class StreamQueue : DeviceAttribute, ServerInfo, DirectoryContext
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

		public StreamQueue( ComponentSerializer XmlNode, int deviceHeader )
			: base( XmlNode, deviceHeader, 7706, ResourceQueue.wrapperDisposed )
		{
			CheckProject();
		}

		/// <summary>
		/// Maps the generator function onto the device type code: OFF and PINK both give
		/// activeManager, WHITE gives nextPropStore, and every other value gives syncObjectCache.
		/// </summary>
		EditorType CheckPane( PRIRORA.NetworkTypes.GeneratorFunction value )
		{
			if ( value == PRIRORA.NetworkTypes.GeneratorFunction.OFF || value == PRIRORA.NetworkTypes.GeneratorFunction.PINK )
				return EditorType.activeManager;
			return (value == PRIRORA.NetworkTypes.GeneratorFunction.WHITE) ? EditorType.nextPropStore : EditorType.syncObjectCache;
		}

		/// <summary>
		/// By default the generator is off, with tone 1, band pass centre 1000, width 2 and the
		/// band pass off.
		/// </summary>
		public sealed override void CheckProject()
		{
			idHandle = false;
			timerInstance = ResourceQueue.syncObjectCache;
			userDataInitialized = 0.0f;
			captionMap = PRIRORA.NetworkTypes.GeneratorFunction.OFF;
			currentCategory = 1;
			windowCollection = (float)1000.0;
			firstPropStore = (float)2.0;
			optionsID = false;
		}

		public override void AttachAddin( ComponentSerializer XmlNode )
		{
			bool _lock = false;
			try
			{
				System.Threading.Monitor.Enter( filterInitialized, ref _lock );

				// Generator block 7700; this field order is the wire layout, and the function is
				// sent as the mapped type code, not the raw enum.
				ImageHelper pcf = ImageHelper.PrintStub( 7700, 128 );

				pcf.InsertSymbol( (uint)ExitDatabase );

				// Used
				pcf.UncheckMethod( firstName );

				// inState
				pcf.UncheckMethod( idHandle );

				// Input Route
				pcf.InsertSymbol( (uint)timerInstance );

				// Function Type
				pcf.InsertSymbol( (uint)CheckPane( captionMap ) );

				// Gain
				pcf.NavigateDialog( userDataInitialized );

				// Actual Tone Frequency
				pcf.InsertSymbol( currentCategory );

				// Band Pass Centre Frequency
				pcf.NavigateDialog( windowCollection );

				// Band Pass Width
				pcf.NavigateDialog( firstPropStore );

				// Band Pass inState
				pcf.UncheckMethod( optionsID );

				// Save...
				XmlNode.RemoveResource( pcf, false );
			}
			finally
			{
				if ( _lock )
				{
					System.Threading.Monitor.Exit( filterInitialized );
				}
			}
		}

		// Call this anytime the type or tone frequency is set. 
		// The block will determine if tone needs to be written, etc.
		private void ClearProcess()
		{
			// A tone frequency is sent only for OFF or PINK: OFF always sends 1000 and PINK sends
			// currentCategory. Any other function leaves pathCache as it was and sends nothing.
			if ( captionMap == PRIRORA.NetworkTypes.GeneratorFunction.OFF || captionMap == PRIRORA.NetworkTypes.GeneratorFunction.PINK )
			{
				// For example, OFF sends 7712 with 1000, while PINK with a tone of 440 sends 7712
				// with 440.
				pathCache = (captionMap == PRIRORA.NetworkTypes.GeneratorFunction.OFF) ? 1000u : currentCategory;
				NavigatePlugin( 7712, pathCache );
			}
		}

		#endregion // Constructors


		#region Data Access

		public bool FormatForm
		{
			get { return idHandle; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					idHandle = value;
					OpenToolbox( 7704, idHandle );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public PRIRORA.NetworkTypes.GeneratorFunction HideLine
		{
			get { return captionMap; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					captionMap = value;
					// The tone frequency goes out before the type under 7710, so it is already in
					// place by the time the device receives the new type.
					ClearProcess();
					NavigatePlugin( 7710, (uint)CheckPane( captionMap ) );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public float IncreaseTeltanex
		{
			get { return userDataInitialized; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					userDataInitialized = value;
					CheckCondition( 7708, userDataInitialized );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public uint OpenControl
		{
			get { return currentCategory; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					currentCategory = value;
					// Only the tone parameter is updated; if the function is not OFF or PINK,
					// nothing is sent to the device.
					ClearProcess();
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		#endregion // Data Access


		#region Properties

		public float TestOptions
		{
			get { return windowCollection; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					windowCollection = value;
					CheckCondition( 7714, windowCollection );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public float InsertResource
		{
			get { return firstPropStore; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					firstPropStore = value;
					CheckCondition( 7716, firstPropStore );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public bool ReduceDialog
		{
			get { return optionsID; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					optionsID = value;
					OpenToolbox( 7718, optionsID );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		#endregion // Properties


		#region Load/Save

		public override bool SortOptions( FormSite XmlNode )
		{
			bool ok = JoinLine( XmlNode, 7703, "Generator+ used", DisconnectDevice );
			ok = (JoinLine( XmlNode, 7705, "Generator+ inState", idHandle ) && ok);
			ok = (DisposeOptions( XmlNode, 7707, "Generator+ input route", (uint)timerInstance ) && ok);
			ok = (DisposeOptions( XmlNode, 7711, "Generator+ function type", (uint)CheckPane( captionMap ) ) && ok);
			ok = (CopyCommand( XmlNode, 7709, "Generator+ gain", userDataInitialized ) && ok);
			// Saves pathCache, which is the last frequency sent, not currentCategory. It stays 0
			// until ClearProcess has run.
			ok = (DisposeOptions( XmlNode, 7713, "Generator+ actual tone frequency", pathCache ) && ok);
			ok = (CopyCommand( XmlNode, 7715, "Generator+ band pass centre freq", windowCollection ) && ok);
			ok = (CopyCommand( XmlNode, 7717, "Generator+ band pass width", firstPropStore ) && ok);
			ok = (JoinLine( XmlNode, 7719, "Generator+ band pass inState", optionsID ) && ok);
			return ok;
		}

		#endregion
	}
}
