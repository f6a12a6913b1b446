using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    /// <summary>
    /// Abstract base class for meter view models in the Live Tablet Bridge.
    /// Holds common variables and methods.
    /// </summary>
    public abstract class TabletMeterViewModel : MeterViewModel
    {
        #region common member variables
        /// Which type of meter table (DAW, peak, VU, etc.) is the meter displaying?
        protected MeterDisplayType m_displayType;
        /// Minimum signal level to display.
        protected double m_minSignalLevel;
        /// Maximum signal level to display.
        protected double m_maxSignalLevel;
        /// Minimum signal level to display (in dBs).
        protected double m_minSignalLevelDBs;
        /// Maximum signal level to display (in dBs).
        protected double m_maxSignalLevelDBs;
        /// Attack delta.
        private double m_attackDelta;
        /// Release delta.
        private double m_releaseDelta;
        /// Number of bars to display.
        private int m_numberOfBars;
        /// True if we are using one of the DAW meter types.
        private bool m_usingDawMeters;
        /// Scale and levels for the meter.  Includes segment boundary locatations and fill colours.
        private string m_meterScaleAndLevels;
        /// Fall deltas for the meter.
        private string m_meterDeltaScales;
        /// Change points (dB values where fall delta changes) for the meter.
        private string m_meterChangePoints;
        /// True if signal has reached peak level (determines display behaviour of "peak LED" in meter)
        private bool m_isClipping;
        #endregion

        /// Number of segments that DAW meter is divided into.  Hardcoded for now.
        private readonly int NumberSegmentsInDawMeters = 12;

        /// <summary>
        /// Constructor
        /// </summary>
        public TabletMeterViewModel()
        {
            // Defaults are a DAW scale and a single bar.
            SetMeterDisplayType(MeterDisplayType.SignalSmall); // default setting
            MaxDisplayBars = 1; // default setting
        }
        
        /// <summary>
        /// Set the meter display type - a type from the MeterDisplayType enum.
        /// At the console, this maps directly to a physical type of meter table
        /// (peak, DAW, VU, etc) like the AMEK TAC or BBC PPM scale.
        /// </summary>
        /// <param name="type">Display type</param>
        public void SetMeterDisplayType(MeterDisplayType type)
        {
            m_displayType = type;

            // The scale limits come in dB and are converted to linear amplitude as 10^(dB/20), so
            // 0 dB gives 1.0 and -60 dB gives 0.001. The dB properties are then derived back from
            // these values. m_displayType must already be set, because their setters rebuild the
            // scale string for it.
            m_maxSignalLevel = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(m_displayType, null)); // min and max values in dBs
            MaxScaleLevelDBs = (20 * Math.Log10(m_maxSignalLevel));
            // LUFS is symmetric about zero. The linear minimum is the negative of the maximum, and
            // the dB minimum is the negative of the dB maximum.
            if (type == MeterDisplayType.LoudnessPlus9)
            {
                // special case for LUFS - it goes from 0 to +max, and -max to 0.
                m_minSignalLevel = -m_maxSignalLevel;
                MinScaleLevelDBs = -MaxScaleLevelDBs;
            }
            else
            {
                m_minSignalLevel = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(m_displayType, null));
                MinScaleLevelDBs = (20 * Math.Log10(m_minSignalLevel));
            }

            DeltaScales = MeterTableScale.DeltaScalesAsString(m_displayType); // delta scales (between segments of the meter that have different fall speeds
            ChangePoints = MeterTableScale.ChangePointsAsString(m_displayType); // delta change points
            AttackDelta = MeterSettings.Instance.AttackDelta; // attack delta for this meter
            ReleaseDelta = MeterSettings.Instance.ReleaseDelta; // release delta for this meter
        }

        /// <summary>
        /// Passes information from the meter server to determine the clipping status of the relevant meter
        /// </summary>
        public bool IsClipping
        {
            get => m_isClipping; 
            set
            {
                // PropertyChanged is raised only when the value changes.
                if (IsClipping != value)
                {
                    m_isClipping = value;
                    OnPropertyChanged("IsClipping");
                }
            }
        }

        /// <summary>
        /// Getter and setter for the MeterScaleAndLevels property.  This is the scale and
        /// levels info that defines the segment boundaries and fill colours for the meter.
        /// </summary>
        public string MeterScaleAndLevels
        {
            get => m_meterScaleAndLevels;
            set
            {
                m_meterScaleAndLevels = value;
                OnPropertyChanged("MeterScaleAndLevels");
            }
        }

        /// <summary>
        /// minimum scale value (dB)
        /// </summary>
        public double MinScaleLevelDBs
        {
            get => m_minSignalLevelDBs;
            set
            {
                m_minSignalLevelDBs = value;
                // Changing either limit rebuilds MeterScaleAndLevels for the current display type.
                UpdateMeterScaleString();
                OnPropertyChanged("MinScaleLevelDBs");
            }
        }

        /// <summary>
        /// maximum scale value (dB)
        /// </summary>
        public double MaxScaleLevelDBs
        {
            get => m_maxSignalLevelDBs;
            set
            {
                m_maxSignalLevelDBs = value;
                UpdateMeterScaleString();
                OnPropertyChanged("MaxScaleLevelDBs");
            }
        }

        /// <summary>
        /// Meter Delta Scales (dB/sec fall rate) as comma separated string
        /// (one delta scale value for each segment of the meter)
        /// </summary>
        public string DeltaScales
        {
            get => m_meterDeltaScales;
            set
            {
                m_meterDeltaScales = value;
                OnPropertyChanged("DeltaScales");
            }
        }

        /// <summary>
        /// Change Points (dB) where Delta Scales change as comma separated string.
        /// Length of this string is one less that Delta Scales string.
        /// </summary>
        public string ChangePoints
        {
            get => m_meterChangePoints;
            set
            {
                m_meterChangePoints = value;
                OnPropertyChanged("ChangePoints");
            }
        }

        /// <summary>
        /// Attack delta scale string (db/sec attack rate) passed to meter server
        /// </summary>
        public double AttackDelta
        {
            get => m_attackDelta;
            private set
            {
                m_attackDelta = value;
                OnPropertyChanged("AttackDelta");
            }
        }

        /// <summary>
        /// Release delta scale string (db/sec release rate) as passed to meter server.
        /// </summary>
        public double ReleaseDelta
        {
            get => m_releaseDelta;
            private set
            {
                m_releaseDelta = value;
                OnPropertyChanged("ReleaseDelta");
            }
        }

        /// <summary>
        /// Number of meter bars.  A single meter has one bar, a stereo pair has two, etc.
        /// Left to right order in the string follows the order in the list of meter entries in the assigner
        /// function.
        /// </summary>
        public int NumberOfBars
        {
            get => m_numberOfBars;
            set
            {
                if (m_numberOfBars != value)
                {
                    m_numberOfBars = value;
                    OnPropertyChanged("NumberOfBars");
                }
            }
        }

        /// <summary>
        /// True if using DAW meters
        /// </summary>
        public bool UsingDawMeters
        {
            get => m_usingDawMeters;
            set
            {
                if (m_usingDawMeters != value)
                {
                    m_usingDawMeters = value;
                    OnPropertyChanged("UsingDawMeters");
                }
            }
        }

        /// <summary>
        /// Subclasses to implement - fetches meter levels.  Values can be
        /// DAW segment, dBFS, or dB.  The type of info returned will dictate
        /// how it is displayed.
        /// 
        /// Returned as an array of doubles.  For an 8-meter array, there'll be
        /// 8 doubles.
        /// </summary>
        public abstract double[] GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// Method to return meter levels in a format ready to be sent via Websocket
        /// (single byte array).
        /// 
        /// The first 4 bytes hold the number of display bars. They are followed by the
        /// highest fill level (0.0 to 1.0) across the meter entries as a double.
        /// The rest of the array is left as zeros.
        /// </summary>
        /// <returns> byte array of meter levels</returns>
        public byte[] GetMeterLevelsAsByteArray()
        {
            // With no bars, null is returned and IsClipping is left unchanged.
            if (SingleMeterBars == null)
            {
                return null;
            }

         
            int retPos = 0;
            // The size is 4 bytes for the bar count plus 8 per display bar, so 2 bars give 20
            // bytes. Only the first double after the header is written. The rest stays zero.
            var retInts = new byte[sizeof(UInt32) + MaxDisplayBars * sizeof(double)];

            // BitConverter writes in host byte order.
            Buffer.BlockCopy(BitConverter.GetBytes(MaxDisplayBars), 0, retInts, retPos, sizeof(UInt32));

            retPos += 4;

            bool isClipping = false;

            if (SingleMeterBars != null && SingleMeterBars.Count > 0)
            {
                byte[] buf = Array.Empty<byte>();

                double maxFillValue = 0;

                // This code assumes 1 meter entry per strip
                if (SingleMeterBars[0].MeterEntries.Count > 0)
                {
                    // Use the first signal format as it is a requirement that all meter types are the same
                    var signalFormat = MeterSlots.GetSignalFormat(SingleMeterBars[0].MeterEntries[0]);
                    // Raw DAW values are segment counts out of 12, so 6 gives 0.5. A count of 12
                    // or more counts as clipping and is capped at 1.0.
                    var scale = 1f / NumberSegmentsInDawMeters;
                    // Bounded by both MaxDisplayBars and the number of entries in the first bar.
                    for (int meterIndex = 0; meterIndex < MaxDisplayBars && meterIndex < SingleMeterBars[0].MeterEntries.Count; meterIndex++)
                    {
                        //from SignalProcHelpers get DAW segment, dBFS, or dB from meter entry
                        var entry = SingleMeterBars[0].MeterEntries[meterIndex];
                        var value = MeterSlots.GetRawMeterValue(entry);

                        if (signalFormat == SignalFormat.NumberOfLitSegments)
                        {
                            // Updated per entry, but every entry uses the first entry's signal
                            // format, so all entries agree.
                            UsingDawMeters = true;
                            var normalisedValue = scale * value;
                            isClipping = isClipping || (value >= NumberSegmentsInDawMeters);
                            normalisedValue = Math.Min(1.0, normalisedValue); // Max mins to prevent overflow - using DAW meters can yield a value greater than 1.0
                            normalisedValue = Math.Max(0.0, normalisedValue);
                            maxFillValue = Math.Max(maxFillValue, normalisedValue);
                            buf = BitConverter.GetBytes(normalisedValue);
                        }
                        else
                        {
                            UsingDawMeters = false;
                            // Get peak and clipping info from the console monitoring function
                            var isPeak = MeterSlots.GetMeterOverload(entry);
                            isClipping = isClipping || isPeak;
                            double meterSignalDBs;
                            // NaN or non-positive levels are shown at the bottom of the scale.
                            // Log10 of them would give NaN or negative infinity.
                            if (double.IsNaN(value) || value <= 0)
                            {
                                meterSignalDBs = MinScaleLevelDBs;
                            }
                            else
                            {
                                //meter scale is set up for dB values, so covert to aid comparisons in GetMeterFill function
                                var meterSignal = RangeLimitHelper.RangeLimit(value, m_minSignalLevel, m_maxSignalLevel); 
                                // The clamped linear level is converted to dB, so 0.5 gives about
                                // -6.02 dB.
                                meterSignalDBs = (20 * Math.Log10(meterSignal));
                            }

                            var fillValue = MeterTableScale.GetMeterFill(meterSignalDBs, // value (dB)
                                m_displayType); // meter table type

                            maxFillValue = Math.Max(maxFillValue, fillValue);
                            buf = BitConverter.GetBytes(fillValue);
                        }
                    }
                    // Only the highest fill is sent. buf is 8 bytes once any entry has been
                    // processed and empty otherwise. With MaxDisplayBars at 0, nothing is copied
                    // into the 4-byte array.
                    Buffer.BlockCopy(BitConverter.GetBytes(maxFillValue), 0, retInts, retPos, buf.Length);
                }
            }
            // Clipping from any entry in this pass sets the flag. A pass with no clipping clears
            // it.
            IsClipping = isClipping;

            return retInts;
        }

        /// <summary>
        /// Update the Meter Scale string
        /// </summary>
        private void UpdateMeterScaleString()
        {
            // call a function in MeterTableScale to convert scale (from predefined scale values) and
            // levels (from segment boundary locatations) to a string
            MeterScaleAndLevels = MeterTableScale.ScaleValuesAndLevelsAsString(m_displayType);
        }
        
    }
}
