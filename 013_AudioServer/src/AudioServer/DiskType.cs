/*
 * Wraps one numeric setting shown as a frequency on a logarithmic knob. The base gets
 * RealValueEventArgs(5000), 1000 and 15000. Snapshots and grouping use factor variants, and each
 * hardware update calls SaveActivity on the DialogDictionary.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
    internal class DiskType : RealGenericFunction
    {
        readonly DialogDictionary wrapperLength;
        static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(5000);
        private void QuoteStream()
        {
        }

        public DiskType(string queryHeader, 
			AssignerRegularity currentKeywords, 
			int firstUserData, 
			int timerMap, 
			DialogDictionary nodeLength)
            : base(wrapperID, 1000, 15000, double.NaN, double.NaN, false)
        {
            // Must precede SetFunctions, which reads AutoSection from this field.
            wrapperLength = nodeLength;

            // Alone among the RealGenericFunction classes here, it pairs Factor storage with
            // Factor grouping; the others use the Offset pair.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
					 DisplayAs.DisplayFreq, PRIRORA.DisplayUtils.StandardLegends.FreqLegends,
					 this, false, ScaleType.Logarithmic),
                                new FactorRealSnapshotStorageGenericStorage(this,
                                    wrapperLength.AutoSection),
                                new FactorRelativeMasterSlaveGenericGrouping(this));
        }
        

        protected override void UpdateHardware()
        {
			wrapperLength.SaveActivity();
		}
    }
}
