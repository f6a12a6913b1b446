/*
 * Reports the highest linear channel value, using a default level both as a floor and as a
 * fallback. LoadControl reads each entry through JoinAspect, treats NaN or non-positive readings
 * as the default and keeps the maximum, starting from that default. QuoteOptions, which the
 * constructor also runs, resets the value to the default. InsertPane returns the result.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Meter reporting the highest linear channel value.
	/// </summary>
	public class ProjectLoaderRegistryTree
	{
		#region Public Properties
		private readonly double defaultLevel;
		private double currentValue;
		private MeterDisplayType displayType;
		private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;

        public ProjectLoaderRegistryTree(double input) {
            this.defaultLevel=input;
            QuoteOptions();
        }
      
        public MeterDisplayType UnregisterEditor {
            private get { return this.displayType; }
            set {this.displayType=value;}
        }

        public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return meterInfo; }
            set { meterInfo=value;}
        }
        
        public double InsertPane {
            get { return currentValue;}
        }
		#endregion

		#region Public methods
		
		public void LoadControl()
		{
			// Starting from the default makes it a floor: with a default of 0.001 and readings of
			// 0.5 and NaN, the NaN counts as 0.001 and the result is 0.5.
			double worstValue = defaultLevel;
			if (MeterInfo != null)
			{
				foreach (MeterEntry childEntry in MeterInfo.MeterEntries)
				{
					double cvalue = EditorSerializerRegistryTree.JoinAspect(childEntry);

					// Treat special cases NaN and <=0
					double dBcvalue;
					if ((double.IsNaN(cvalue) || (cvalue <= 0.0)))
					{
						dBcvalue = defaultLevel;
					}
					else 
					{
						dBcvalue = cvalue;
					}

					worstValue = Math.Max(worstValue, dBcvalue);
				}
			}

			this.currentValue = worstValue;
		}
		
		public void QuoteOptions()
		{
			this.currentValue = defaultLevel;
		}
		#endregion
    }
}
