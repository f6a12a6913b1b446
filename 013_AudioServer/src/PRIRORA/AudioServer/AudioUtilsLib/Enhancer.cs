/*
 * Connects an audio enhancer's user controls to its DSP engine block. Each function class here is
 * a ranged real-valued function that wires a knob, snapshot storage and master/slave grouping to
 * itself. In its UpdateHardware override, it logs its value and calls the matching Update method
 * on its parent EnhancerProcessingBlock. Each Update method reads that function's current value
 * and scales it into the form written to the EnhancerProcess: radians per sample, 0–10, 0–1.5 or a
 * DBToGain result. DisposeMenu allocates the process and SaveFunction frees it; every method of
 * the block that reads or replaces it holds the lock on cancelList, and a sample-rate change
 * resends both cutoffs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using AudioServer;

namespace PRIRORA.AudioServer.AudioUtilsLib
{
    //=============================================================================
	class EnhancerHfDriveFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
	{
		#region Instance Data
		/// <summary>
		/// Parent block whose UpdateHfDrive this function calls; set once in the constructor and
		/// never changed.
		/// </summary>
		EnhancerProcessingBlock parentProcessingBlock ;
		#endregion

		/// <summary>
		/// Static, so one RealValueEventArgs holding 0 is shared by every HF drive function and
		/// passed to the base together with the 0–100 range.
		/// </summary>
		static RealValueEventArgs constructionOptions = new RealValueEventArgs( 0 ) ;

		//-------------------------------------------------------------------------
		public EnhancerHfDriveFunction( String name, int index,
									AssignerRegularity regularity, int instance,
									EnhancerProcessingBlock parentProcessingBlock ) : base( constructionOptions, 0, 100, double.NaN, double.NaN, false )
		//-------------------------------------------------------------------------
		{
			// Store the parent block token
			this.parentProcessingBlock = parentProcessingBlock ;

			// Three collaborators are bound here. The first is a knob with percent display, a
			// linear scale and three legends of increasing length. The other two are an
			// offset-based snapshot store tied to the parent's AutoSection and offset-based
			// relative grouping. Every linear control in this file uses the offset pair; both
			// cutoffs use the factor pair.
			SetFunctions(
				new KnobGenericAssignerFunction( name, regularity, index, instance,
											DisplayAs.DisplayAsPercent,
											new String[]{ "HFDr", "HF Drv", "HF Drive" },
											this,
											false, ScaleType.Linear, double.NaN, double.NaN, 1,
											DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d ),
				new OffsetRealSnapshotStorageGenericStorage( this, parentProcessingBlock.AutoSection ),
				new OffsetRelativeMasterSlaveGenericGrouping( this )
			) ;
		}

		//-------------------------------------------------------------------------
		protected override void UpdateHardware()
		//-------------------------------------------------------------------------
		{
			// Logs before pushing; the push does nothing if the parent currently has no engine
			// block, so the value is not written anywhere by this call.
			EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
					"EnhancerHfDriveFunction: Update Hardware called with value {0}", this.CurrentRealValue ) ;
			
			// UpdateHfDrive divides the 0–100 value by 10 before writing it.
			parentProcessingBlock.UpdateHfDrive() ;
		}
	}

	//=============================================================================
	class EnhancerHfCutOffFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
    {
        #region Instance Data
        /// <summary>
        /// Parent block whose UpdateHfCutOff this function calls.
        /// </summary>
        EnhancerProcessingBlock parentProcessingBlock;
        #endregion

        /// <summary>
        /// Value 20000 sits at the top of this function's 2000–20000 range.
        /// </summary>
        static RealValueEventArgs constructionOptions = new RealValueEventArgs( 20000) ;

        #region Constructors
        //-------------------------------------------------------------------------
        public EnhancerHfCutOffFunction(String name, int index,
            AssignerRegularity regularity, int instance,
            EnhancerProcessingBlock parentProcessingBlock)
            : base(constructionOptions, 2000, 20000, double.NaN, double.NaN, false)
        //-------------------------------------------------------------------------
        {
            // Store the parent block token
            this.parentProcessingBlock = parentProcessingBlock;

            // Logarithmic knob scale paired with factor-based storage and grouping, the same
            // combination used by the LF cutoff. The 0.4 stands where the linear controls pass 1.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, instance,
                    DisplayAs.DisplayAsFreqKHz,
                    new String[] { "HFCO", "HF CtOff", "HF Cutoff" },
                    this,
                    false, ScaleType.Logarithmic, double.NaN, double.NaN, 0.4,
                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1),
                new FactorRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
            );
        }
        #endregion

        #region Public Methods
        #endregion

        #region Overrides
        //-------------------------------------------------------------------------
        protected override void UpdateHardware()
        //-------------------------------------------------------------------------
        {
            // Logs the new value, then has the parent convert and write it.
            EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
                    "EnhancerHfCutOffFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            // UpdateHfCutOff converts Hz to radians per sample with the sample rate read at the
            // moment of the call.
            parentProcessingBlock.UpdateHfCutOff();
        }
        #endregion
    }

    //=============================================================================
	class EnhancerHfAmountFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
	{
		#region Instance Data
		/// <summary>
		/// Parent block whose UpdateHfAmount this function calls.
		/// </summary>
		EnhancerProcessingBlock parentProcessingBlock ;
		#endregion

		/// <summary>
		/// Shared static value 0, at the bottom of the 0–100 range.
		/// </summary>
		static RealValueEventArgs constructionOptions = new RealValueEventArgs( 0 ) ;

		#region Constructors
		//-------------------------------------------------------------------------
		public EnhancerHfAmountFunction( String name, int index,
									AssignerRegularity regularity, int instance,
									EnhancerProcessingBlock parentProcessingBlock ) : base( constructionOptions, 0, 100, double.NaN, double.NaN, false )
		//-------------------------------------------------------------------------
		{
			// Store the parent block token
			this.parentProcessingBlock = parentProcessingBlock ;

			// Same knob, offset storage and grouping arrangement as the HF drive, differing only
			// in name and legends.
			SetFunctions(
				new KnobGenericAssignerFunction( name, regularity, index, instance,
											DisplayAs.DisplayAsPercent,
											new String[]{ "HFAm", "HF Amnt", "HF Amount" },
											this,
											false, ScaleType.Linear, double.NaN, double.NaN, 1,
											DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d ),
				new OffsetRealSnapshotStorageGenericStorage( this, parentProcessingBlock.AutoSection ),
				new OffsetRelativeMasterSlaveGenericGrouping( this )
			) ;
		}
		#endregion

		#region Public Methods
		#endregion

		#region Overrides
		//-------------------------------------------------------------------------
		protected override void UpdateHardware()
		//-------------------------------------------------------------------------
		{
			EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
					"EnhancerHfAmountFunction: Update Hardware called with value {0}", this.CurrentRealValue ) ;

			// UpdateHfAmount scales 0–100 down to 0–1.5 before writing it.
			parentProcessingBlock.UpdateHfAmount() ;
		}
		#endregion
	}

	//=============================================================================
	class EnhancerLfDriveFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
    {
        #region Instance Data
        /// <summary>
        /// Parent block whose UpdateLfDrive this function calls.
        /// </summary>
        EnhancerProcessingBlock parentProcessingBlock;
        #endregion

        /// <summary>
        /// Shared static value 0, inside the 0–100 range.
        /// </summary>
        static RealValueEventArgs constructionOptions = new RealValueEventArgs( 0) ;

        #region Constructors
        //-------------------------------------------------------------------------
        public EnhancerLfDriveFunction(String name, int index,
            AssignerRegularity regularity, int instance,
            EnhancerProcessingBlock parentProcessingBlock)
            : base(constructionOptions, 0, 100, double.NaN, double.NaN, false)
        //-------------------------------------------------------------------------
        {
            // Store the parent block token
            this.parentProcessingBlock = parentProcessingBlock;

            // Linear percent knob with offset storage and grouping, mirroring the HF drive.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, instance,
                    DisplayAs.DisplayAsPercent,
                    new String[] { "LFDr", "LF Drv", "LF Drive" },
                    this,
                    false, ScaleType.Linear, double.NaN, double.NaN, 1,
                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        #endregion

        #region Public Methods
        #endregion

        #region Overrides
        //-------------------------------------------------------------------------
        protected override void UpdateHardware()
        //-------------------------------------------------------------------------
        {
            EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
                    "EnhancerLfDriveFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            // UpdateLfDrive divides by 10, so the written value runs 0–10.
            parentProcessingBlock.UpdateLfDrive();
        }
        #endregion
    }

    //=============================================================================
	class EnhancerLfCutOffFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
    {
        #region Instance Data
        /// <summary>
        /// Parent block whose UpdateLfCutOff this function calls.
        /// </summary>
        EnhancerProcessingBlock parentProcessingBlock;
        #endregion

        /// <summary>
        /// Value 20 is the bottom of this function's 20–250 range.
        /// </summary>
        static RealValueEventArgs constructionOptions = new RealValueEventArgs( 20) ;

        #region Constructors
        //-------------------------------------------------------------------------
        public EnhancerLfCutOffFunction(String name, int index,
            AssignerRegularity regularity, int instance,
            EnhancerProcessingBlock parentProcessingBlock)
            : base(constructionOptions, 20, 250, double.NaN, double.NaN, false)
        //-------------------------------------------------------------------------
        {
            // Store the parent block token
            this.parentProcessingBlock = parentProcessingBlock;

            // Labelled as a turnover, but the parent writes this value as the engine's LfCutOff
            // after converting it to radians per sample.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, instance,
                    DisplayAs.DisplayAsFreqKHz,
                    new String[] { "LFTv", "LF TOver", "LF Turnover" },
                    this,
                    false, ScaleType.Logarithmic, double.NaN, double.NaN, 0.4,
                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1),
                new FactorRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
            );
        }
        #endregion

        #region Public Methods
        #endregion

        #region Overrides
        //-------------------------------------------------------------------------
        protected override void UpdateHardware()
        //-------------------------------------------------------------------------
        {
            // Logs before the parent converts and writes the value.
            EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
                    "EnhancerLfCutOffFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            // Sends the value through the same Hz-to-radians conversion as the HF cutoff.
            parentProcessingBlock.UpdateLfCutOff();
        }
        #endregion
    }

	//=============================================================================
	class EnhancerInputGainFunction : RealGenericFunction //GenericAssignerFunction
    //=============================================================================
	{
		#region Instance Data
		/// <summary>
		/// Parent block whose UpdateInGain this function calls.
		/// </summary>
		EnhancerProcessingBlock parentProcessingBlock ;
		#endregion

		#region Constructors
		/// <summary>
		/// Shared static value 0, the centre of this function's −20 to 20 range.
		/// </summary>
		static RealValueEventArgs constructionOptions = new RealValueEventArgs( 0 ) ;

		//-------------------------------------------------------------------------
		public EnhancerInputGainFunction( String name, int index,
									AssignerRegularity regularity, int instance,
									EnhancerProcessingBlock parentProcessingBlock ) : base( constructionOptions, -20, 20, double.NaN, double.NaN, false )
		//-------------------------------------------------------------------------
		{
			// Store the parent block token
			this.parentProcessingBlock = parentProcessingBlock ;

			// Uses the shared FxInputGainLegends instead of its own legend strings.
			SetFunctions(
				new KnobGenericAssignerFunction( name, regularity, index, instance,
											DisplayAs.DisplayAsGain,
											StandardLegends.FxInputGainLegends,
											this,
											false, ScaleType.Linear, double.NaN, double.NaN, 1,
											DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d ),
				new OffsetRealSnapshotStorageGenericStorage( this, parentProcessingBlock.AutoSection ),
				new OffsetRelativeMasterSlaveGenericGrouping( this )
			) ;
		}
		#endregion

		#region Public Methods
		#endregion

		#region Overrides
		//-------------------------------------------------------------------------
		protected override void UpdateHardware()
		//-------------------------------------------------------------------------
		{
			EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
					"EnhancerInputGainFunction: Update Hardware called with value {0}", this.CurrentRealValue ) ;

			// UpdateInGain passes the value through DBToGain before writing it.
			parentProcessingBlock.UpdateInGain() ;
		}
		#endregion
	}
	
	//=============================================================================
	internal class EnhancerProcessingBlock : BitmapSettings
    //=============================================================================
	{
		/// <summary>
		/// One trace source shared by the block and all its function classes; every message in this
		/// file is logged at Verbose level.
		/// </summary>
		public static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "EnhancerBlock" ) ;

		#region Instance data

		// Function references
		EnhancerInputGainFunction	inGainFunction ;
		/// <summary>
		/// Each function field is kept so that its Update method can read the current value, and is
		/// also registered through StoreFunction in the constructor.
		/// </summary>
		EnhancerOutputGainFunction	outGainFunction ;

		/// <summary>
		/// The two cutoff functions are the only ones whose written values depend on the sample
		/// rate.
		/// </summary>
		EnhancerLfCutOffFunction	lfCutOffFunction ;
		EnhancerHfCutOffFunction	hfCutOffFunction ;

		EnhancerLfDriveFunction		lfDriveFunction ;
		EnhancerHfDriveFunction		hfDriveFunction ;

		EnhancerLfAmountFunction		lfAmountFunction ;
		EnhancerHfAmountFunction		hfAmountFunction ;

		/// <summary>
		/// Wraps the inherited messageList. Because the getter uses `as`, it returns null when
		/// messageList is empty or holds anything other than an EnhancerProcess, and every Update
		/// method then skips its write.
		/// </summary>
		private EnhancerProcess audioEngineBlock
		{
			get
			{ return messageList as EnhancerProcess ; }
			set
			{ messageList = value ; }
		}
		#endregion

		//-------------------------------------------------------------------------
		public EnhancerProcessingBlock( AssignerRegularity regularity, int index,
									AutoSection autoSection, LedColourType ledColour = (LedColourType)( 1 | 2 | 4 ) )
					: base( regularity, index, autoSection, ledColour )
		//-------------------------------------------------------------------------
		{
			// Instantiate all the functions we get to choose from in this configuration - don't assign them to the control yet
			StoreFunction( inGainFunction = new EnhancerInputGainFunction( "EnhancerInGain", index, regularity, 0, this ) ) ;
			// Each function receives this block as its parent, which closes the loop from
			// UpdateHardware back to the Update methods below.
			StoreFunction( outGainFunction = new EnhancerOutputGainFunction( "EnhancerOutGain", index, regularity, 0, this ) ) ;

			StoreFunction( lfCutOffFunction = new EnhancerLfCutOffFunction( "EnhancerLfCutOff", index, regularity, 0, this ) ) ;
			StoreFunction( hfCutOffFunction = new EnhancerHfCutOffFunction( "EnhancerHfCutOff", index, regularity, 0, this ) ) ;

			StoreFunction( lfDriveFunction = new EnhancerLfDriveFunction( "EnhancerLfDrive", index, regularity, 0, this ) ) ;
			StoreFunction( hfDriveFunction = new EnhancerHfDriveFunction( "EnhancerHfDrive", index, regularity, 0, this ) ) ;

			StoreFunction( lfAmountFunction = new EnhancerLfAmountFunction( "EnhancerLfAmount", index, regularity, 0, this ) ) ;
			StoreFunction( hfAmountFunction = new EnhancerHfAmountFunction( "EnhancerHfAmount", index, regularity, 0, this ) ) ;

			// Unlike the all-pass block, this drive is always bypassable and always receives
			// FxInLegends.
			SelectDrive( "EnhancerIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends ) ;
			// Registers a reset function by name.
			AddResetFunction( "EnhancerReset" ) ;

			// Need to do this any time we sample rate change
			RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += new EventHandler( SampleRate_ValueChanged );
		}

		#region Static constants
		#endregion

		#region Public Methods

		/// <summary>
		/// Resets the audio processing part of the block, generally in response to a sample rate change
		/// </summary>
		//----------------------------------------------------------
		protected override void DisposeMenu()
		//----------------------------------------------------------
		{
			// Validate object state
			lock ( cancelList )
			{
				// Recreate the blank filter state
				audioEngineBlock = AudioServer.AudioUtilsLib.DspEngine.AddCommand.Enhancers.Allocate();
			}
		}

		//----------------------------------------------------------
		protected override void SaveFunction()
		//----------------------------------------------------------
		{
			// Validate object state
			lock ( cancelList )
			{
				// Frees only an allocated block.
				if ( audioEngineBlock != null )
				{
					AudioServer.AudioUtilsLib.DspEngine.AddCommand.Enhancers.Free( audioEngineBlock ) ;
				}

				// Cleared in every case, so a second call frees nothing and later Update calls see
				// null and do nothing.
				audioEngineBlock = null;
			}
		}
		#endregion

		#region Private Methods
		//-------------------------------------------------------------------------
		private void SampleRate_ValueChanged( object sender, EventArgs e )
		//-------------------------------------------------------------------------
		{
			// Only the cutoffs are stored as radians per sample, which depends on the rate. Drive,
			// amount and gain are independent of the rate and are not resent here.
			UpdateLfCutOff() ;
			UpdateHfCutOff() ;
		}

		/// <summary>
		/// Read afresh on every access rather than cached, so each conversion uses the rate in
		/// effect at that moment.
		/// </summary>
		protected double SampleRate
		{
			get
			{
				return RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
			}
		}
		#endregion

		#region Public Methods
		public void UpdateLfCutOff()
		{
			// Takes the same lock as DisposeMenu and SaveFunction, so the engine block cannot be
			// replaced or freed between the null check and the write.
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					// Worked example at a rate of 48000: 100 Hz gives 2π·100/48000 ≈ 0.0131. The
					// 20–250 range spans roughly 0.0026 to 0.0327.
					double	tempDouble = lfCutOffFunction.CurrentRealValue.RealValue ;

					// Convert Hz to radians per sample
					float	tempFloat = (float)( Math.PI * 2.0 * tempDouble / SampleRate ) ;
					audioEngineBlock.LfCutOff = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateLfCutOff() called for \"{0} {1}\". GUI value {2}, written DSP value lfCutOff={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}

		//-------------------------------------------------------------------------
		public void UpdateLfDrive()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = lfDriveFunction.CurrentRealValue.RealValue ;

					// Map 0 to 10
					float	tempFloat = (float)( tempDouble / 10.0 ) ;
					// Example: a knob value of 35 is written as 3.5, and 100 is written as 10.
					audioEngineBlock.LfDrive = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateLfDrive() called for \"{0} {1}\". GUI value {2}, written DSP value lfDrive={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}

		//-------------------------------------------------------------------------
		public void UpdateLfAmount()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = lfAmountFunction.CurrentRealValue.RealValue ;

					// Map 0 to 1.5
					float	tempFloat = (float)( tempDouble * 1.5 / 100 ) ;
					// Example: 50 is written as 0.75, and 100 as 1.5.
					audioEngineBlock.LfAmount = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateLfAmount() called for \"{0} {1}\". GUI value {2}, written DSP value lfAmount={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}

		//-------------------------------------------------------------------------
		public void UpdateHfCutOff()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = hfCutOffFunction.CurrentRealValue.RealValue ;

					// Convert Hz to radians per sample
					float	tempFloat = (float)( Math.PI * 2.0 * tempDouble / SampleRate ) ;
					// At a rate of 48000 the 2000–20000 range maps to about 0.262 to 2.618, all
					// below π, which corresponds to half the sample rate.
					audioEngineBlock.HfCutOff = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateHfCutOff() called for \"{0} {1}\". GUI value {2}, written DSP value hfCutOff={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}
		//-------------------------------------------------------------------------
		public void UpdateHfDrive()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = hfDriveFunction.CurrentRealValue.RealValue ;

					// Map 0 to 10
					float	tempFloat = (float)( tempDouble / 10.0 ) ;
					// Same 0–100 to 0–10 division as the LF drive; for example, 72 becomes 7.2.
					audioEngineBlock.HfDrive = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateHfDrive() called for \"{0} {1}\". GUI value {2}, written DSP value hfDrive={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}
		//-------------------------------------------------------------------------
		public void UpdateHfAmount()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = hfAmountFunction.CurrentRealValue.RealValue ;

					// Map 0 to 1.5
					float	tempFloat = (float)( tempDouble * 1.5 / 100 ) ;
					// Same scaling as the LF amount; for example, 20 becomes 0.3.
					audioEngineBlock.HfAmount = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateHfAmount() called for \"{0} {1}\". GUI value {2}, written DSP value hfAmount={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}
		//-------------------------------------------------------------------------
		public void UpdateInGain()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = inGainFunction.CurrentRealValue.RealValue ;

					// The knob holds −20 to 20, and the engine receives DBToGain's result narrowed
					// to float.
					float	tempFloat = (float)ProcessingBlockUtils.DBToGain( tempDouble ) ;
					audioEngineBlock.InGain = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateInGain() called for \"{0} {1}\". GUI value {2}, written DSP value inGain={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}
		//-------------------------------------------------------------------------
		public void UpdateOutGain()
		//-------------------------------------------------------------------------
		{
			lock ( cancelList )
			{
				if ( audioEngineBlock != null )
				{
					double	tempDouble = outGainFunction.CurrentRealValue.RealValue ;

					float	tempFloat = (float)ProcessingBlockUtils.DBToGain( tempDouble ) ;
					// Same conversion as UpdateInGain, but it reads outGainFunction and writes
					// OutGain.
					audioEngineBlock.OutGain = tempFloat ;

					traceSource.TraceEvent( TraceEventType.Verbose, 0,
							"EnhancerProcessingBlock.UpdateOutGain() called for \"{0} {1}\". GUI value {2}, written DSP value outGain={3}",
							Regularity, Regular, tempDouble, tempFloat ) ;
				}
			}
		}
		#endregion
	}
}
