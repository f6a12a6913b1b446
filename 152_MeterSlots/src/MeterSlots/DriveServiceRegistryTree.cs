using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Meter with attack and release ballistics and peak tracking in decibels.
	/// </summary>
	public class DriveServiceRegistryTree
	{
		#region Static methods

        private static bool IsValidLevel(double level)
        {
            bool result = (!double.IsNaN(level) && level > 0.0);

            return result;
        }

        public DriveServiceRegistryTree(double level)
		{
			this.minimumLevel = level;
			this.SignalLevelDecibels=this.minimumLevel;
            this.PeakLevelDecibels = this.minimumLevel;
        }
		#endregion

		#region Public Properties

		private readonly double minimumLevel;
		private MeterDisplayType displayType;
		private double linearMinimum;
		private double linearMaximum;
		private long lastStreamTime;
		private double signalLevel;
		private double peakLevel;
		private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;
		private bool overloaded;
		private double? attackDeltaDb;
		private double? releaseDeltaDb;

        public double SignalLevelDecibels {
            get { return signalLevel; }
            private set { this.signalLevel=value; }
        }

        public double PeakLevelDecibels {
            get { return this.peakLevel; }
            private set { this.peakLevel=value;}
        }

        public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return this.meterInfo; }
            set { this.meterInfo=value;}
        }

        public double LoadWindow {
            get { return FunctionServiceRegistryTree.SplitStub(this.SignalLevelDecibels, this.displayType) ; }
        }

        public double QuoteSymbol {
            get { return FunctionServiceRegistryTree.SplitStub(this.PeakLevelDecibels, this.displayType) ; }
        }

        public bool IsOverloaded {
            get { return this.overloaded; }
            private set { this.overloaded = value;}
        }
        
        public double? AttackDeltaDb {
            get { return this.attackDeltaDb; }
            set { this.attackDeltaDb = value;}
        }

        public double? ReleaseDeltaDb {
            get { return this.releaseDeltaDb; }
            set { this.releaseDeltaDb = value;}
        }
  
        public void RebuildImage(MeterDisplayType unit)
        {
            this.displayType = unit;
            // The display range is given in dB and turned into linear bounds, for example -60 dB
            // gives 0.001.
            this.linearMinimum = Math.Pow(10.0, 0.05 * FunctionServiceRegistryTree.PublishDockingPane( displayType ));
            this.linearMaximum = Math.Pow(10.0, 0.05 * FunctionServiceRegistryTree.AllocateNode( displayType ));
        }

        public void ResolveDockingPane()
        {
            IsOverloaded = false;
            // A variable to hold the maximum value read from all channels
            double worstCaseMeterLevel = minimumLevel;
            double worstCasePeakLevel = minimumLevel;

            // Read all meters in the meter bar info.
            if (!ReadWorstCaseLevels(ref worstCaseMeterLevel, ref worstCasePeakLevel)  )
            {
                return;
            }

            // Compute the time base in seconds using the stopwatch clock.
            long timeNow = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous update. On the first call lastStreamTime is 0, so
            // the step is large and the signal lands on the meter level.
            double timebase = (double)(timeNow - lastStreamTime) / (double)Stopwatch.Frequency;
            lastStreamTime = timeNow;

            // Attack factor is true if SignalLevel is lower than meterlevel.
            bool attackFactor = worstCaseMeterLevel >= SignalLevelDecibels;

            // Rate of change per second, scaled by the time base.
            double rate_dB_per_Sec = FunctionServiceRegistryTree.ListMemory(attackFactor, SignalLevelDecibels, displayType, AttackDeltaDb, ReleaseDeltaDb);
            rate_dB_per_Sec *= timebase;

            // Limit the step so the signal does not pass the meter level.
            rate_dB_per_Sec = (attackFactor) ? Math.Min(rate_dB_per_Sec, worstCaseMeterLevel - SignalLevelDecibels) : Math.Max(rate_dB_per_Sec, worstCaseMeterLevel - SignalLevelDecibels);

            // increment output signal.
            SignalLevelDecibels += rate_dB_per_Sec;

            // Keep the peak value up-to-date.
            PeakLevelDecibels = Math.Max(worstCasePeakLevel, SignalLevelDecibels);
        }
		
		/// <summary>
		/// Reset the level to minimum.
		/// </summary>
		public void CheckMenuItem()
        {
			// Set to minimum value.
			SignalLevelDecibels = minimumLevel;
		}
		
		#endregion
		
		#region Private methods

		/// <summary>
		/// This method obtains the worst values in dB of the current MeterEntries (active channels).
		/// </summary>
		/// <returns>True if meter info is available.</returns>
		private bool ReadWorstCaseLevels(ref double worstCaseMeterLevel, ref double worstCasePeakLevel)
		{
            PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo info = MeterInfo;
			if (info == null)
			{
				return false;
			}

			foreach( MeterEntry entry in info.MeterEntries )
			{
				double[] levels = EditorSerializerRegistryTree.UnregisterEditor(entry);

                double cMeterLevel;
                double cPeakLevel;
				switch (EditorSerializerRegistryTree.DetachBookmark(entry))
				{
				case PackageLoaderRegistryTree.urlList:
                    // In this format, index 0 is the meter level and index 1 is the peak. Both are
                    // linear and are converted to dB here.
                    cMeterLevel = ConvertMeterLevel(levels[0]);
                    cPeakLevel = ConvertPeakLevel(levels[1]);
					break;
					
				case PackageLoaderRegistryTree.cancelInitialized:
					// In this format the readings are used as they arrive, with no dB conversion.
					cMeterLevel = (double)levels[0];
                    cPeakLevel = (double)levels[1];
					break;

				default:
					// Any other format stops the whole update with an exception.
					throw new NotSupportedException("Unsupported meter signal format");
				}

                // Update if required
                worstCaseMeterLevel = Math.Max(worstCaseMeterLevel, cMeterLevel);
                worstCasePeakLevel = Math.Max(worstCasePeakLevel, cPeakLevel);

                // One overloaded channel marks the meter as overloaded.
                if (!IsOverloaded)
                {
                    IsOverloaded = EditorSerializerRegistryTree.InsertPane(entry);
                }
			}

			return true;
		}

        private double ConvertMeterLevel(double input)
        {
            if (!IsValidLevel(input))
            {
                // Don't update
                return minimumLevel;
            }
            // The reading is limited to the display's linear range before the logarithm, so the
            // result stays within the range set by RebuildImage.
            double result = 20.0 * Math.Log10(TextFileInvokerStubLoader.ConnectWindow(input, this.linearMinimum, this.linearMaximum));
            return result;
        }

        private double ConvertPeakLevel(double input)
        {
            if (!IsValidLevel(input))
            {
                // Don't update
                return minimumLevel;
            }
            double result = 20.0 * Math.Log10(input);
            return result;
        }

        #endregion
	}
}
