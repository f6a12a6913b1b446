/*
 * Reports the lowest channel level in decibels, using a fixed default when no reading is usable.
 * InsertPane converts each entry's linear reading from JoinAspect with 20·log10 and keeps the
 * minimum, starting from the default. LoadControl, which the constructor also calls, resets the
 * level to the default. UnregisterEditor passes DecibelLevel and the chosen DisplayType to
 * FunctionServiceRegistryTree.SplitStub.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Meter reporting the lowest channel level in decibels.
	/// </summary>
	public class DeviceTableRegistryTree
	{
		#region Public Properties
		private readonly double defaultLevel;
		private double decibelLevel;
		private MeterDisplayType displayType;
		private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;

        public DeviceTableRegistryTree(double input) {
            this.defaultLevel=input;
            LoadControl();
        }

        public double DecibelLevel {
            get { return decibelLevel; }
            private set { this.decibelLevel=value; }
        }
        
        public MeterDisplayType DisplayType {
            private get { return this.displayType; }
            set {this.displayType=value;}
        }

        public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return meterInfo; }
            set { meterInfo=value; }
        }
        
        public double UnregisterEditor {
            get 
            {
                return FunctionServiceRegistryTree.SplitStub(DecibelLevel, DisplayType);
            }
        }
		#endregion

		#region Public methods

		public void InsertPane()
		{
			// Because the minimum starts at the default, the result never rises above it: with a
			// default of -80, a reading of 0.5 gives about -6.02 dB, and the minimum stays at -80.
			double peakValue = defaultLevel;
			if (MeterInfo != null)
			{
				foreach (MeterEntry childEntry in MeterInfo.MeterEntries)
				{
					double cvalue = EditorSerializerRegistryTree.JoinAspect(childEntry);

					// Treat special cases NaN and <=0
					double dBcvalue;
					// NaN and non-positive readings have no logarithm, so they count as the
					// default level. A null MeterInfo also leaves the default in place.
					if ((double.IsNaN(cvalue) || (cvalue <= 0.0)))
					{
						dBcvalue = defaultLevel;
					}
					else
					{
						dBcvalue = 20.0 * Math.Log10(cvalue);
					}

					peakValue = Math.Min(peakValue, dBcvalue);
				}
			}

			this.DecibelLevel = peakValue;
		}
		
		public void LoadControl()
		{
			this.DecibelLevel = defaultLevel;
		}
		
		#endregion
    }
}
