/*
 * Builds a single-section all-pass filter block on top of StandardMultipleBiquadBlock. The
 * constructor fills the one filter slot with a TemplateHelper configured from the constants and
 * the two-entry mode table. It then registers the in/bypass drive, a reset function and a polarity
 * selection. DisposeMenu and SaveFunction form a pair: the first takes a DSP-side all-pass process
 * from the engine's AllPasses pool, and the second returns it. Both do this under the lock on
 * cancelList, so replacing AllPassProcess cannot overlap other code holding that lock.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioUtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.Buttons;
using PRIRORA.DebugLogging;
using PRIRORA.DisplayUtils;
using PRIRORA.FaderUtils;
using PRIRORA.Faders;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.SnapshotControllers;
using PRIRORA.GenericFunctionLib.GrabbedResetTools;
using PRIRORA.GenericFunctionLib.FunctionFocusTracker;
using PRIRORA.GigPerf;
using PRIRORA.Knobs;
using PRIRORA.LedUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.VisualComponents;

namespace PRIRORA.AudioServer.AudioUtilsLib
{
    //=============================================================================
    internal class AllPassProcessingBlock : StandardMultipleBiquadBlock
    //=============================================================================
    {
        /// <summary>
        /// Frequency limits handed to TemplateHelper as its minimum and maximum frequency.
        /// </summary>
        private const double minFrequency = 20.0 ;
		private const double maxFrequency = 20000.0 ;

		/// <summary>
		/// Starting gain, knob position and Q for the TemplateHelper; initialKnob is also the
		/// default value carried by both mode-table entries.
		/// </summary>
		private const double initialGain = 1000.0 ;
		private const double initialKnob = 0.4 ;
		private const double initialQ = 0.4;
		private const double cutOffGain = 1.0 ;

		/// <summary>
		/// Static table shared by every instance, with one entry per all-pass order. Each entry has
		/// a short and a long legend and exactly one BiquadMode. The entries differ only in name,
		/// legends, mode and the final flag, which is true for FirstOrder and false for
		/// SecondOrder.
		/// </summary>
		static readonly List<ProjectSet> modeTypes = new List<ProjectSet>()
		{
			new ProjectSet( "FirstOrder", new String[] { "1st", "1st Order" }, new List<BiquadMode> { BiquadMode.FirstOrderAllPass }, initialKnob, 20.4, null, null, false, true ),
			new ProjectSet( "SecondOrder", new String[] { "2nd", "2nd Order" }, new List<BiquadMode> { BiquadMode.SecondOrderAllPass }, initialKnob, 20.4, null, null, false, false ),
		} ;

		public AllPassProcessingBlock( AssignerRegularity regularity, int index,
									AutoSection autoSection, LedColourType ledColour = (LedColourType)( 1 | 2 | 8 )
					,bool bypassable = false
					)
					: base( 1, regularity, index, autoSection, ledColour, false )
		//-------------------------------------------------------------------------
		{
			// Only slot 0 of filterBlocks is filled, matching the 1 passed to the base
			// constructor.
			filterBlocks[0] = new TemplateHelper(
						0,
						this,
						regularity,
						index,
						"AllPass",
						null,
						initialGain,
						modeTypes,
						minFrequency,
						maxFrequency,
						initialQ,
						cutOffGain,
						false,
						true,
						true,
						true,
						false,
						false,
						false,
						null
						) ;
			// The bypassable flag is passed twice and also chooses the legends: FxInLegends when
			// true, null otherwise.
			SelectDrive( "AllPassIn", bypassable, OptionsHelper.reasonCount, bypassable ? StandardLegends.FxInLegends : null ) ;
			AddResetFunction( "AllPassReset" ) ;
			ChangeSelection( "AllPassPolarity", StandardLegends.AllPassPolarityLegends ) ;
		}

		#region Audio Processing Methods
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
				AllPassProcess = AudioServer.AudioUtilsLib.DspEngine.AddCommand.AllPasses.Allocate();
				ResetActivator() ;
			}
		}

		//----------------------------------------------------------
		protected override void SaveFunction()
		//----------------------------------------------------------
		{
			// Validate object state
			lock ( cancelList )
			{
				// The type pattern both checks for null and casts, so Free only ever receives an
				// actual AllPassProcess.
				if ( AllPassProcess is AllPassProcess tempAllPassProcess)
				{
					AudioServer.AudioUtilsLib.DspEngine.AddCommand.AllPasses.Free( tempAllPassProcess ) ;
				}
				// Cleared in every case, so a repeated call frees nothing and leaves the property
				// null until DisposeMenu allocates again.
				AllPassProcess = null;
			}
		}
		#endregion
	}
}
