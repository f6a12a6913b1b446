/*
 * Builds a four-band sub-synth processing block whose bands each have an in-state switch, a gain,
 * a centre frequency, a width, a selective reset and a meter, plus one sub gain and one LF boost
 * control for the whole block. The constructor creates these functions and registers them with
 * StoreFunction. The public update methods read the current control values, derive DSP parameters
 * and write them to a SubSynthProcess element. DisposeMenu takes that element from the engine's
 * SubSynths pool and SaveFunction returns it. Every DSP write holds the cancelList lock and is
 * skipped while no element is allocated.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

using PRIRORA.Severity;


namespace AudioServer
{
    class BuilderContext : BitmapSettings, MemoryQueue
    {
        /// <summary>
        /// Sizes every per-band array and the default tables, so DefaultCentreFreqs and
        /// DefaultWidths must hold at least this many entries.
        /// </summary>
        const int NumBands = 4;

        /// <summary>
        /// Typed view over the base messageList field; it yields null when nothing is allocated or
        /// when messageList holds another type, and every DSP method tests for that null.
        /// </summary>
        SubSynthProcess ProcessingElement
        {
            get { return messageList as SubSynthProcess; }
            set { messageList = value; }
        }

        static readonly SeverityTraceSource LogSource = new SeverityTraceSource( "SubSynthBlock" );

        /// <summary>
        /// Shown on the gain control while its band is OFF, matching the -10000 start value of the
        /// non-LF band gains.
        /// </summary>
        static readonly RealValueEventArgs OffGainValue = new RealValueEventArgs( -10000 );
        /// <summary>
        /// Default centre frequencies for bands 1 to 4, indexed by bandIndex.
        /// </summary>
        static readonly double[] DefaultCentreFreqs = new Double[] { 29, 45, 70, 100 };
        /// <summary>
        /// Default relative widths; GetBandEdgeFreqs multiplies a width by its centre to get the
        /// band's span in Hz.
        /// </summary>
        static readonly double[] DefaultWidths = new Double[] { 0.42, 0.45, 0.45, 0.26 };
        /// <summary>
        /// The one-based band number i fills {0}, so the reset legends count from 1 while the
        /// arrays count from 0.
        /// </summary>
        static readonly FormattedLegendCache ResetLegends = new FormattedLegendCache(
            new[] { "Rst{0}", "Reset {0}" } );

        readonly MenuInfo[] bandInStates;
        readonly MenuItemDesigner[] bandGains;
        readonly ClientSettings[] bandCentreFreqs;
        readonly ConfigStream[] bandWidths;
        readonly SelectiveResetGenericFunction[] bandResets;
        readonly GroupAwareMeterAssignerFunction[] bandMeters;
        readonly ReferenceStream subGain;
        readonly TextFileInfo lfBoost;

        public BuilderContext( AssignerRegularity regularity, int regular, AutoSection autoSection )
            :
            base( regularity, regular, autoSection, LedColourType.Magenta,
            false, false )
        {
            bandInStates    = new MenuInfo[NumBands];
            bandGains       = new MenuItemDesigner[NumBands];
            bandCentreFreqs = new ClientSettings[NumBands];
            bandWidths      = new ConfigStream[NumBands];
            bandResets      = new SelectiveResetGenericFunction[NumBands];
            bandMeters      = new GroupAwareMeterAssignerFunction[NumBands];

            AddGroupAwareFunction();

            // The loop runs over one-based band numbers for the legends, and bandIndex is used for
            // arrays and function indexes.
            for (int i = 1; i <= NumBands; i++)
            {
                var bandIndex = i - 1;
                // Bands 1 and 2 are the LF bands, and they get isLf as their in-state argument and
                // 0 as their starting gain, while bands 3 and 4 start at -10000.
                bool isLf = (i == 1 || i == 2);


                StoreFunction( bandInStates[bandIndex]
                    = new MenuInfo( "SubSynthBandInState", regularity, regular, bandIndex, this, isLf ) );
                StoreFunction( bandGains[bandIndex]
                    = new MenuItemDesigner( "SubSynthBandGain", regularity, regular, bandIndex, this, isLf ? 0 : -10000 ) );
                StoreFunction( bandCentreFreqs[bandIndex]
                    = new ClientSettings( "SubSynthBandCentreFreq", regularity, regular, bandIndex, this, DefaultCentreFreqs[bandIndex] ) );
                StoreFunction( bandWidths[bandIndex]
                    = new ConfigStream( "SubSynthBandWidth", regularity, regular, bandIndex, this, DefaultWidths[bandIndex] ) );
                // Resetting a band restores only its gain, centre frequency and width; the
                // in-state switch is not in the list.
                StoreFunction( bandResets[bandIndex]
                    = new SelectiveResetGenericFunction( "SubSynthResetBand", regularity, regular, bandIndex,
                    new GenericFunction[] { bandGains[bandIndex], bandCentreFreqs[bandIndex], bandWidths[bandIndex] },
                    ResetLegends.GetLegends( i ) ) );
                StoreAssignerFunction( bandMeters[bandIndex]
                    = new SolutionList( "SubSynthBandMeter", regularity, regular, bandIndex, this, null,
                        bandIndex, DisplayAs.DisplayAsGain ) );
                // Run once per band at construction so the gain display and legend text match the
                // starting values before any change arrives.
                UpdateBandGainValidity( bandIndex );
                UpdateBandEdgeFreqDisplay( bandIndex );
            }

            StoreFunction( subGain
                = new ReferenceStream( "SubSynthSubGain", regularity, regular, 0, this ) );
            StoreFunction( lfBoost
                = new TextFileInfo( "SubSynthLfBoost", regularity, regular, 0, this ) );

            AddResetFunction( "SubSynthReset" );

            SelectDrive( "SubSynthIn", true, PathLoader.OptionsHelper.nameToken, StandardLegends.FxInLegends );
        }

        /// <summary>
        /// Allocation and release both hold cancelList, the same lock the update methods take, so
        /// no DSP write runs while the element is being swapped.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock ( cancelList )
            {
                ProcessingElement = DspEngine.AddCommand.SubSynths.Allocate();
            }
        }

        /// <summary>
        /// Nulls the element after freeing it, so later update calls skip their DSP writes and do
        /// not touch a pooled element.
        /// </summary>
        protected override void SaveFunction()
        {
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    DspEngine.AddCommand.SubSynths.Free( ProcessingElement );
                    ProcessingElement = null;
                }
            }
        }

        /// <summary>
        /// Asks each band meter to refresh its meter source information.
        /// </summary>
        public void RemoveIcon()
        {
            foreach ( var bandMeter in bandMeters )
            {
                bandMeter.UpdateMeterSourceInfo();
            }
        }

        /// <summary>
        /// Works only on the gain control's display and validity, never on the DSP; ShowToolbar
        /// sends the matching gain.
        /// </summary>
        void UpdateBandGainValidity( int bandIndex ) // Update the ON/OFF levels for the individual slider
        {
            if ( bandInStates[bandIndex].CurrentBoolValue.BoolValue ) // ON
            {
                bandGains[bandIndex].GenericAssignerFunction.ForceDisplay( null );
                bandGains[bandIndex].GenericAssignerFunction.SetValidity( true );
            }
            else // OFF
            {
                // When OFF the slider is marked invalid and forced to the off position, but the
                // stored gain value is left as it was, so switching back ON restores it.
                bandGains[bandIndex].GenericAssignerFunction.SetInputValidity( InputValidity.InputInvalid, true );
                bandGains[bandIndex].GenericAssignerFunction.ForceDisplay( OffGainValue ); // Move the virtual position down to -10000
            }
        }

        /// <summary>
        /// Retrieves the low and high edge frequecies in Hz for a particular band.
        /// </summary>
        /// <param name="bandIndex">Index of the band to retrieve from.</param>
        /// <param name="lowHz">(Out) low edge frequency of the band.</param>
        /// <param name="highHz">(Out) high edge frequency of the band.</param>
        void GetBandEdgeFreqs( int bandIndex, out double lowHz, out double highHz )
        {
            // Places the band around the centre geometrically: lowHz times highHz equals centre
            // squared, and highHz minus lowHz equals width times centre.
            double center = bandCentreFreqs[bandIndex].CurrentRealValue.RealValue;
            double offset = (bandWidths[bandIndex].CurrentRealValue.RealValue * center);
            // Worked example for band 1 with centre 29 and width 0.42: offset is 12.18, the root
            // is sqrt(37.09 + 841), about 29.63, so lowHz is about 23.54 and highHz is 841 /
            // 23.54, about 35.72.
            lowHz  = Math.Sqrt( offset * offset / 4 + center * center ) - offset / 2;
            highHz = center * center / lowHz;
        }

        /// <summary>
        /// Update the edge frequency display for a particular band
        /// </summary>
        /// <param name="bandIndex">Index of the band to change.</param>
        void UpdateBandEdgeFreqDisplay( int bandIndex )
        {
            double lowHz, highHz;
            GetBandEdgeFreqs( bandIndex, out lowHz, out highHz );
            // Rounds to whole hertz, so the band 1 defaults show as "24-36Hz" and the band 4
            // defaults (100, 0.26) as "88-114Hz".
            var valueText = Math.Round( lowHz, 0 ) + "-" + Math.Round( highHz, 0 ) + "Hz";
            bandGains[bandIndex].ChangeConnection( valueText );
        }

        /// <summary>
        /// Updates the low and high limits for a particular band.
        /// </summary>
        /// <param name="bandIndex">Index of the band to change.</param>
        public void ShowTextFile( int bandIndex )
        {
            // The display text is refreshed even when no DSP element is allocated, because that
            // step sits outside the lock.
            UpdateBandEdgeFreqDisplay( bandIndex );

            // Update the DSP
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    double lowFreqHz, highFreqHz;
                    GetBandEdgeFreqs( bandIndex, out lowFreqHz, out highFreqHz );
                    ProcessingElement.SetLowFreqHz( bandIndex, ( float )lowFreqHz );
                    ProcessingElement.SetHighFreqHz( bandIndex, ( float )highFreqHz );

                    LogSource.TraceEvent( TraceEventType.Verbose, 0, "UpdateBandEdgeFreqs(bandIndex={0}) called for \"{1} {2}\". Set DSP value LowFreq={3}, HighFreq={4}",
                        bandIndex, Regularity, Regular,
                        lowFreqHz,
                        highFreqHz );
                }
            }
        }

        /// <summary>
        /// Updates the state and gain level for a particular band.
        /// </summary>
        /// <param name="bandIndex">Index of the band to change.</param>
        public void ShowToolbar( int bandIndex )
        {
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    // An OFF band sends a linear gain of 0 whatever its dB setting; an ON band
                    // sends its dB value converted by DBToGain.
                    var bandGain = bandInStates[bandIndex].CurrentBoolValue.BoolValue
                        ? (float)ProcessingBlockUtils.DBToGain( bandGains[bandIndex].CurrentRealValue.RealValue )
                        : 0;
                    ProcessingElement.SetBandGain( bandIndex, bandGain );

                    LogSource.TraceEvent( TraceEventType.Verbose, 0, "UpdateBandGain(bandIndex={0}) called for \"{1} {2}\". Set DSP value BandGain={3}",
                        bandIndex, Regularity, Regular,
                        bandGain );
                }
            }
        }

        /// <summary>
        /// Updates the slider's validity and display first and then pushes the gain, so the display
        /// and the DSP follow the same in-state.
        /// </summary>
        public void LoadReference( int bandIndex )
        {
            UpdateBandGainValidity( bandIndex );
            ShowToolbar( bandIndex );
        }

        public void LoadStore()
        {
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    // The sub gain is kept in dB on the control and converted only when written to
                    // the DSP.
                    var subGainValue = (float)ProcessingBlockUtils.DBToGain( subGain.CurrentRealValue.RealValue );
                    ProcessingElement.SubGain = subGainValue;

                    LogSource.TraceEvent( TraceEventType.Verbose, 0, "UpdateSubGain called for \"{0} {1}\". Set DSP value SubGain={2}",
                        Regularity, Regular,
                        subGainValue );
                }
            }
        }

        public void ProcessTreeNode()
        {
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    // The LF boost is passed in dB, with no conversion, apart from narrowing to
                    // float.
                    float lfBoostDb = (float)lfBoost.CurrentRealValue.RealValue;
                    ProcessingElement.LfBoostDb = lfBoostDb;

                    LogSource.TraceEvent( TraceEventType.Verbose, 0, "UpdateLfBoost called for \"{0} {1}\". Set DSP value LfBoostDb={2}",
                        Regularity, Regular,
                        lfBoostDb );
                }
            }
        }
    }

    /// <summary>
    /// Whole-block sub gain control, a knob whose changes go straight to the owning block's
    /// LoadStore.
    /// </summary>
    class ReferenceStream : RealGenericFunction
    {
        public ReferenceStream( string name, AssignerRegularity regularity, int regular, int index, BuilderContext owner )
            : base( InitialValue, -10000, 10, -85, double.NaN, false )
        {
            currentPath = owner;

            SetFunctions( new KnobGenericAssignerFunction( name, regularity, regular, index, DisplayAs.DisplayAsGain, AssignLegends, this ),
                new OffsetRealSnapshotStorageGenericStorage( this, currentPath.AutoSection ),
                new OffsetRelativeMasterSlaveGenericGrouping( this ) );
        }

        static readonly string[] AssignLegends = new[] { "Sub", "Sub Gain" };
        static readonly RealValueEventArgs InitialValue = new RealValueEventArgs( 0 );

        /// <summary>
        /// Called for a value change; LoadStore reads this function's current value back through
        /// the owner's subGain field.
        /// </summary>
        protected override void UpdateHardware()
        {
            currentPath.LoadStore();
        }

        readonly BuilderContext currentPath;
    }
}
