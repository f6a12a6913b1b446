/*
 * Compares the highest channel reading, in linear units, against a threshold given in decibels.
 * RLinMeterFullScale converts the threshold to linear form in the constructor and again whenever
 * InsertPane changes it. DisconnectDialog stores the maximum reading and SortForm resets it to
 * zero. The four bool properties are the four orderings of that stored peak against the linear
 * threshold.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Compares the peak channel level against a threshold given in decibels.
	/// </summary>
	public class PaneTableRegistryTree
    {
        #region Private Fields

        private const double ResetLevel = 0.0;
        private double peakLevel;
        private double linearPeakLevel;
        private double thresholdDecibels;
        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;

        #endregion

        #region Public Properties
        
        public PaneTableRegistryTree(double linDecMeterFullScale) {
            this.thresholdDecibels = linDecMeterFullScale;
            this.linearPeakLevel = RLinMeterFullScale(linDecMeterFullScale);
        }

		public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return this.meterInfo; }
            set { this.meterInfo=value;}
        }
        
        public double InsertPane {
            get { return this.thresholdDecibels;}
            set
            {
                if(!this.thresholdDecibels.Equals(value))
                {
                    this.thresholdDecibels=value;
                    linearPeakLevel = RLinMeterFullScale(this.thresholdDecibels);
                }
            }
        }
        
        public bool LoadControl { 
            get { return (peakLevel > linearPeakLevel); }
        }
        
        public bool QuoteOptions { 
            get { return (peakLevel >= linearPeakLevel); }
        }

        public bool NavigateSolution { 
            get { return (peakLevel < linearPeakLevel); }
        }

        public bool SplitStore { 
            get { return (peakLevel <= linearPeakLevel); }
        }

		#endregion Public Properties
		
		#region Public Methods

        public void DisconnectDialog()
		{
			// Starting at zero means an empty or null MeterInfo stores a peak of 0, the same value
			// SortForm resets to.
			double worstCase = 0.0;
			if (MeterInfo != null)
			{
				foreach (MeterEntry entry in MeterInfo.MeterEntries)
				{
					double reading = EditorSerializerRegistryTree.JoinAspect(entry);
					if (double.IsNaN(reading)) 
					{
						// Math.Max returns NaN if either argument is NaN, so NaN is mapped to
						// negative infinity instead. Under cancelInitialized that value becomes
						// 10^(-infinity) = 0.
						reading = double.NegativeInfinity;
					}

					switch (EditorSerializerRegistryTree.DetachBookmark(entry))
					{
					case PackageLoaderRegistryTree.urlList:
						// Do nothing
						break;
					
					case PackageLoaderRegistryTree.cancelInitialized:
						// Readings in this format are decibels and are converted to linear: -6 dB
						// becomes 10^(-0.3), about 0.501. urlList readings are used as they are.
						reading = RLinMeterFullScale(reading);
						break;

					default:
						throw new NotSupportedException("Unsupported meter signal format");
					}

					worstCase = Math.Max(worstCase, reading);
				}
			}

			peakLevel = worstCase;
		}

        public void SortForm()
        {
			peakLevel = ResetLevel;
		}

        #endregion Public Methods
        
        private double RLinMeterFullScale( double decibelaux )
        {
            // Converts decibels to linear amplitude: a threshold of -20 dB becomes 0.1, so a peak
            // of exactly 0.1 makes QuoteOptions and SplitStore true and the other two false.
            return Math.Pow(10d, 0.05d * decibelaux);
        }
    }
}
