/*
 * Combines per-channel readings into one value, either the smallest or the largest, after an
 * optional conversion. QuoteOptions reads each entry through JoinAspect and substitutes NullValue
 * for NaN. Otherwise it applies ConversionMethod and subtracts Offset, then folds the results by
 * CombinationMethod starting from NullValue. NavigateSolution, which the constructor runs, resets
 * Value to NullValue. The settings are read on each pass, so changing them affects only later
 * calls.
 */
using System;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Implements the combined methods for minimum and maximum peak value lines.
	/// </summary>
	public class StreamTokenRegistryTree
	{
		#region CombinationValueInfo enum

		public enum AssistantScopeRegistryTree
		{
			urlList,
            cancelInitialized,
		}

		#endregion

		#region SingleLevelConversionMethodInfo enum

		public enum DeploymentTypeRegistryTree
		{
			urlList,
            cancelInitialized,
            parentVersion
		}

        #endregion

        #region Private fields

        private SingleMeterBarInfo meterInfo;
        private double nullValue;
        private double offset;
        private DeploymentTypeRegistryTree conversionMethod;
        private AssistantScopeRegistryTree combinationMethod;
        private double currentValue;

        #endregion

        #region Constructors

        public StreamTokenRegistryTree()
		{
			NavigateSolution();
		}

        #endregion

        #region Public Properties

        public SingleMeterBarInfo MeterInfo {
            get { return meterInfo; }
            set { meterInfo=value; }
        }

        public double NullValue {
            get { return nullValue; }
            set { this.nullValue=value;}
        }

        public double Offset {
            get { return offset; }
            set { this.offset=value;}
        }

        public DeploymentTypeRegistryTree ConversionMethod {
            get { return conversionMethod; }
            set { conversionMethod = value; }
        }
        
        public AssistantScopeRegistryTree CombinationMethod {
            get { return combinationMethod;}
            set { combinationMethod=value; }
        }
        
        public double Value {
            get { return this.currentValue; }
            private set {this.currentValue = value;}
        }

		#endregion

		#region Methods

		/// <summary>
		/// Applies the actual conversion method to the input argument.
		/// </summary>
		/// <param name="linearInput">A positive linear input value.</param>
		private double ApplyConversion(double linearInput)
		{
			switch (ConversionMethod)
			{
                case DeploymentTypeRegistryTree.cancelInitialized:
                    // Amplitude to decibels: 0.5 becomes about -6.02.
                    return (20.0 * Math.Log10(linearInput));

				case DeploymentTypeRegistryTree.parentVersion:
                    // Uses 10·log10 with a fixed -0.691 shift: an input of 1 gives -0.691, and 10
                    // gives 9.309.
                    return (-0.691 + (10.0 * Math.Log10(linearInput)));

				default:
                    return linearInput;
            }
        }

        public void QuoteOptions()
        {
            // NullValue seeds the fold, so it acts as a bound: with urlList the result never rises
            // above NullValue, and with cancelInitialized it never falls below it. A NaN reading
            // equals the seed, so it changes nothing.
            double currentValue = NullValue;
            SingleMeterBarInfo info = MeterInfo;
			// A null MeterInfo or a null entry list skips the loop and stores NullValue.
			if ((info != null) && (info.MeterEntries != null))
			{
                foreach (MeterEntry utility in MeterInfo.MeterEntries)
				{
                    double cTruepeakLevel = EditorSerializerRegistryTree.JoinAspect(utility);
					double utilityValue;

					if (double.IsNaN(cTruepeakLevel)) 
					{
						utilityValue = NullValue;
					}
					else
					{
						// With the cancelInitialized conversion and an Offset of 3, a reading of 1
						// gives 0 - 3 = -3.
						utilityValue = ApplyConversion(cTruepeakLevel) - Offset;
					}

                    // Any CombinationMethod value other than the two listed leaves the seed
                    // untouched, so Value stays NullValue.
                    switch (CombinationMethod)
                    {
                        case AssistantScopeRegistryTree.urlList:
                            if (utilityValue < currentValue) {
                                currentValue = utilityValue;
                            }
                            break;

                        case AssistantScopeRegistryTree.cancelInitialized:
                            if (utilityValue > currentValue) {
                                currentValue = utilityValue;
                            }
                            break;
                    }
				}
			}

            this.Value = currentValue;
        }
        
		public void NavigateSolution()
		{
			Value = NullValue;
		}

        #endregion
    }
}
