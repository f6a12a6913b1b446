using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace USBTiles
{
	/// <summary>
	/// Acts as the bridge for sending an LED to the configuration 
	/// interface. It displays LEDs by sending them on to a delegate
	/// to do the work.
	/// </summary>
	internal class SymbolTableAspectToken : DialogSettingsAspectToken
	{
		/// <summary>
		/// The encoder position is clamped to the range 0 to 96 in control units.
		/// </summary>
		private const double currentNode = 0.0;
		private const double rootNames = 96.0;
		/// <summary>
		/// Milliseconds the new position stays shown before the real value takes over again.
		/// </summary>
		private const int parentKeywords = 500;
		/// <summary>
		/// Ticks in one direction needed before the encoder is treated as moving; smaller bursts
		/// are filtered out.
		/// </summary>
		private const int lockCache = 3;

		private double fontCache;

		/// <summary>
		/// The encoder position as currently displayed by the control
		/// </summary>
		private double queryCount;

		/// <summary>
		/// Last display value before being set to the selection timeout value
		/// </summary>
		/// <remarks>
		/// We keep track of this because the update timeout overrides the real value
		/// with the UpdateTimeOutPosition value. We need to keep track of the
		/// real position to enable us to update the actual status of the control after
		/// the position update.
		/// </remarks>
		private double managerID;

		private double nodeInitialized;

		private Timer pathHandle;

		private bool idInstance;

		private int reasonCollection; // tick mark value

		private bool variableMap;

		private readonly object tickLock = new object();

		private int lastTickTime;

		private readonly OptionsTableAspectToken windowHandle;

		private readonly OptionsTableAspectToken containerSet;

		private readonly ValueDisplayStringGenerator idPosition;

		/// <summary>
		///   The calibration used when displaying the value
		/// </summary>
		protected PrepareEventArgs lockHeader;

		private readonly ProcessResolverAspectToken fontInitialized;

		private ILaw generatorInitialized;

		public SymbolTableAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache, FormTypeAspectToken uriCache, OptionsTableAspectToken previousHandler = null, OptionsTableAspectToken activePropStore = null )
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache, null )
		{
			if ( uriCache != null )
			{
				fontInitialized = new ProcessResolverAspectToken( uriCache, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID );
			}

			// The timer is created stopped and only armed by SortDatabase.
			pathHandle  = new Timer( ListProject );

			if ( activePropStore != null )
			{
				( (MethodProviderAspectToken)activePropStore ).LoadEmulator( 0 );
			}

			containerSet = activePropStore;
			windowHandle = previousHandler;

			idPosition = new ValueDisplayStringGenerator( this );
		} // Constructor

		protected static SeverityTraceSource activeNames = new SeverityTraceSource( "EncoderPositionAssignerControl", true );

		/// <summary>
		/// LED sent on Prepare so the encoder LED is lit by default.
		/// </summary>
		private static readonly LedValueEventArgs currentContainer = new LedValueEventArgs( LedStatus.On, LedColourType.Off, LedColourType.Off );

		~SymbolTableAspectToken()
		{
			if ( pathHandle != null )
			{
				pathHandle.Dispose();
				pathHandle = null;
			}
		} // Destructor

		#region Private Methods

		protected void DetachAssembly(PrepareEventArgs queryID)
		{
			if ( fontInitialized != null )
			{
				fontInitialized.ConnectOutline( queryID );
			}
		} // DetachAssembly

		protected void FreeEditor(ValueEventArgs queryID)
		{
			if ( fontInitialized != null )
			{
				fontInitialized.SearchTreeNode( queryID );
			}
		} // FreeEditor

		#endregion Private Methods

		#region Public Methods

		public override void Prepare( PrepareEventArgs e )
		{
			PrepareEventArgs prepareEventArgs = new PrepareEventArgs();

			prepareEventArgs.InputValid = InputValidity.Independent;
			// Exclusive input is mirrored as exclusive output; anything else becomes independent.
			prepareEventArgs.OutputValid = e.InputValid == InputValidity.Exclusive ? OutputValidity.Exclusive : OutputValidity.Independent;
			prepareEventArgs.DisplayAs = DisplayAs.NumberDefault;
			prepareEventArgs.BaseColour = e.BaseColour;

			lockHeader = prepareEventArgs;

			DetachAssembly( prepareEventArgs );

			FreeEditor( currentContainer );

			// Cancels any pending timeout and tick filtering so the new calibration starts fresh.
			AllocateLine();

			RealPrepareEventArgs prepareIrOnly = e as RealPrepareEventArgs;
			if ( prepareIrOnly != null )
			{
				// Maps the 0 to 96 control range onto the value's function range; without a real
				// calibration there is no law and FreeNetwork falls back to TravelMin.
				generatorInitialized = LawBuilder.MakeMeALaw( prepareIrOnly, rootNames, currentNode, 0.25, false, null );
				fontCache = prepareIrOnly.TravelMin;
				nodeInitialized = prepareIrOnly.TravelMultiplier;
			}
			else
			{
				generatorInitialized = null;
			}

			if ( ( e != null ) && ( containerSet != null ) )
			{
				containerSet.ViewXmlFile( e );
			}

			if ( ( e != null ) && ( windowHandle != null ) )
			{
				windowHandle.ViewXmlFile( e );
			}
		} // Prepare
			
		public override void SearchTeltanex( int queryID )
		{
			lock ( tickLock )
			{
			// Outside the timeout window the position restarts from the last displayed real value.
			if ( !idInstance )
			{
				queryCount = managerID;
			}

			// We only count the ticks if this is the first tick or if we've counted off
			// all the non position changing ticks
			if ( !variableMap )
			{
				// encoder has only been moved since the last time realEncoderPos was called if tickCount is negative or positive
				// reset tickCount to zero if encoder has moved after being moved the opposite direction
				if(((reasonCollection <= 0) && (queryID < 0)) || ((reasonCollection >= 0) && (queryID > 0))) {
					// Same direction, or starting from zero, adds up; a reversal restarts the
					// count from this tick.
					reasonCollection += queryID;
				} else {
					reasonCollection = queryID;
				}
				
				// this is the number of ticks counted as valid moves; irvalid ticks are a single moce usually caused by my decoder code.
				int absTickCount = System.Math.Abs(reasonCollection);
				if ( absTickCount >= lockCache )
				{
					// we've encountered a number of valid encoder moving ticks, so let's add it to our position
					// we also disable any more encoder valid encoder tick checking until realEncoderPos is called again 
					variableMap = true;

					// only the ticks moved past the threshold move the position.
					queryID = ( reasonCollection < 0 ) ? lockCache - absTickCount : absTickCount - lockCache;

					// set tickCount to zero; ticks counted below that are invalid.
					reasonCollection = 0;
				}
			}

			if ( variableMap && ( queryID != 0 ) )
			{
				// The step per tick comes from TravelMultiplier; 2 ticks with a multiplier of 1.5
				// add 3.0.
				queryCount += queryID * nodeInitialized;

				if ( queryCount < currentNode )
				{
					queryCount = currentNode;
				}
				else if ( queryCount > rootNames )
				{
					queryCount = rootNames;
				}

				// Sends the value converted back through the law, not the raw control position.
				Send( new RealValueEventArgs( FreeNetwork( queryCount ) ) );
			}

			// Runs on every tick, even filtered ones, so the timeout window restarts on each tick.
			SortDatabase();
			}
		} // SearchTeltanex

		public override void Display( ValueEventArgs e )
		{
			RealValueEventArgs realValue = e as RealValueEventArgs;
			if ( realValue == null )
			{
				// If we are displaying on an LED send the value
				if ( e is LedValueEventArgs )
				{
					activeNames.TraceEvent( TraceEventType.Warning, 0, "EncoderPositionAssignerControl displaying {0} on LED. Should only receive Real values", e.GetType() );
					FreeEditor( e );
				}
				else
				{
					activeNames.TraceEvent( TraceEventType.Error, 0, "EncoderPositionAssignerControl received unsupported type {0} to display.", e.GetType() );
				}
			}
			else
			{
				// value we are displaying in the encoder can repersent a different real value.
				if ( generatorInitialized != null )
				{
					// Stored but not shown while the timeout is active; SearchTeltanex picks it up
					// once the window ends.
					managerID = generatorInitialized.FunctionToControl( realValue.RealValue );
				}

				// Always update the display version of the control value.
				if ( windowHandle != null )
				{
					// idInstance tells the display whether a user move is in progress, so it can
					// show the new position.
					windowHandle.BatchBuildResource( idPosition, realValue, idInstance );
				}

				if ( containerSet != null )
				{
					containerSet.BatchBuildResource( idPosition, realValue, idInstance );
				}
			}
		} // Display
			
		#endregion Public Methods

		#region Priavte Methods

		private double FreeNetwork( double queryID )
		{
			double realPosition;
			if ( generatorInitialized != null )
			{
				realPosition = generatorInitialized.ControlToFunction( queryID );
			}
			else
			{
				realPosition = fontCache;
			}

			return realPosition;
		} // FreeNetwork

		private void ListProject( object queryID )
		{
			lock ( tickLock )
			{
				// A tick that rearmed the timer after this callback was queued keeps its window;
				// the timer is armed again for the time that remains.
				int elapsed = unchecked( System.Environment.TickCount - lastTickTime );
				if ( idInstance && ( elapsed >= 0 ) && ( elapsed < parentKeywords ) )
				{
					pathHandle.Change( parentKeywords - elapsed, (int)Timeout.Infinite );
					return;
				}

				AllocateLine();
			}
		} // ListProject

		/// <summary>
		/// Arms a one-shot 500 ms timeout; AllocateLine runs on the timer thread when it expires.
		/// </summary>
		private void SortDatabase()
		{
			// Ensure that we are showing new position
			lastTickTime = System.Environment.TickCount;
			pathHandle.Change( parentKeywords, (int)Timeout.Infinite );
			idInstance = true;
		} // SortDatabase

		/// <summary>
		/// Also the timer callback, so it runs on a pool thread, concurrently with ticks.
		/// </summary>
		private void AllocateLine()
		{
			lock ( tickLock )
			{
				// Do NOT show new position
				variableMap   = false;

				// Update display immediately
				idInstance = false;
				pathHandle.Change( (int)Timeout.Infinite, (int)Timeout.Infinite );
			}
		} // AllocateLine
		
		#endregion Private Methods
	} // class SymbolTableAspectToken
}
