/*
 * Turns the highest channel level into a decibel peak and three fade values between 0 and 1.
 * ProcessSolution reads each entry through JoinAspect and keeps the largest non-NaN level. When
 * there is none, it substitutes a marker value, then stores the level in decibels in peakLevel.
 * CopyBookmark, which the constructor calls, restores the no-signal state. QuoteDisk, SelectMenu
 * and DisposeTemplate are computed from peakLevel and fixed thresholds each time they are read.
 * ProcessNetwork reports whether the last pass found no signal.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// Meter driving three indicators from the worst case channel level in decibels.
    /// </summary>
    public class DomainHelperRegistryTree : MethodInfoRegistryTree
    {
        #region Constructors

        public DomainHelperRegistryTree() : this(MinimumMeterLevel)
        {
        }

        public DomainHelperRegistryTree(double level)
        {
            zeroReplacement = level;
            CopyBookmark();
        }

        #endregion

        #region Static fields

        private const double NoSignalValue = 9d;

        private const double InputErrorValue = 0d;

        private const double MeterFullScale = 0d;

        private const double MinimumMeterLevel = -80d;

        /// <summary>
        /// With full scale 0 and minimum -80, the range is 80 dB, so the thresholds below come to
        /// -62.4, -57.6, 0, -65.6, -6.4 and -23.2 dB.
        /// </summary>
        private static readonly double meterRange = Math.Abs(MeterFullScale - MinimumMeterLevel);
        
        private static readonly double firstFadeStart = MinimumMeterLevel + meterRange * 0.22;
        
        private static readonly double firstFadeEnd = MinimumMeterLevel + meterRange * 0.28;
        
        private static readonly double secondFadeEnd = MinimumMeterLevel + meterRange * 1.0;
        
        private static readonly double secondFadeStart = MinimumMeterLevel + meterRange * 0.18;
        
        private static readonly double thirdFadeEnd = MinimumMeterLevel + meterRange * 0.92;
        
        private static readonly double thirdFadeStart = MinimumMeterLevel + meterRange * 0.71;
        
        #endregion

        #region Private fields
        private double zeroReplacement;

        private double peakLevel = 0.0;

        private double worstCaseValue;

        private bool inputError;

        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;

        #endregion

        #region Public methods
        
        public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return meterInfo; }
            set {meterInfo=value;}
        }

        public double QuoteDisk
        {
            get
            {
                // Falls from 1 to 0 as the peak rises across the first fade. A peak of -60 dB
                // gives 1 - (-60 + 62.4) / 4.8 = 0.5. At or below -62.4 dB the value stays 1, and
                // at -57.6 dB or above it is 0.
                double result = 1.0 - Math.Min((Math.Max(firstFadeStart, peakLevel) - firstFadeStart) / (firstFadeEnd - firstFadeStart), 1.0);
                return result;
            }
        }

        public double SelectMenu
        {
            get
            {
                double result = Math.Min((Math.Max(secondFadeStart, peakLevel) - secondFadeStart) / (secondFadeEnd - secondFadeStart), 1.0);
                return result;
            }
        }

        public double DisposeTemplate
        {
            get
            {
                // Rises from 0 at -23.2 dB to 1 at -6.4 dB; for example, -14.8 dB gives 8.4 / 16.8
                // = 0.5.
                double result = Math.Min((Math.Max(thirdFadeStart, peakLevel) - thirdFadeStart) / (thirdFadeEnd - thirdFadeStart), 1.0);
                return result;
            }
        }

        public bool ProcessNetwork {
            get
            {
                return worstCaseValue==(NoSignalValue);
            }
        }

        public void ProcessSolution()
        {
            double worstCaseMeterLevel = double.NaN;
            if (MeterInfo != null) 
            {
                foreach (MeterEntry childEntry in MeterInfo.MeterEntries)
                {
                    // CompareTo sorts NaN below all numbers, so the NaN start takes the first real
                    // level and NaN readings are skipped.
                    double cLevel = EditorSerializerRegistryTree.JoinAspect(childEntry);

                    // Handle NaN values:
                    if (worstCaseMeterLevel.CompareTo(cLevel) < 0.0) {
                        worstCaseMeterLevel = cLevel;
                    }
                }
            }

            // Handle the case of no valid channel:
            if (double.IsNaN(worstCaseMeterLevel))
            {
                if (inputError)
                {
                    // Input errors report a zero level.
                    worstCaseMeterLevel = InputErrorValue;
                }
                else
                {
                    // No signal available.
                    worstCaseMeterLevel = NoSignalValue;
                }
            }
            
            worstCaseValue = worstCaseMeterLevel;

            // Compute the peak level in dB:
            if (worstCaseValue==NoSignalValue)
            {
                // The no-signal marker is not converted; the peak takes the replacement level
                // instead, which is -80 dB by default.
                peakLevel = zeroReplacement;
            } 
            else 
            {
                // A linear level of 0.1 gives 20 × log10(0.1) = -20 dB. The input-error value 0
                // gives negative infinity, which drives QuoteDisk to 1 and the other two fades to
                // 0.
                peakLevel = 20 * Math.Log10(worstCaseValue);
            }
        }

        public void CopyBookmark()
        {
            peakLevel = zeroReplacement;
            worstCaseValue = NoSignalValue;
        }

		#endregion
    }
}
