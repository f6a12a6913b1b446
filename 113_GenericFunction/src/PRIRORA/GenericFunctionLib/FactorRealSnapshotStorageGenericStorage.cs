using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class FactorRealSnapshotStorageGenericStorage : ScalableRealSnapshotStorageGenericStorage
    {
        public FactorRealSnapshotStorageGenericStorage(
                RealGenericFunction genericFunction,
                AutoSection autoSection,
                bool? dynamicallyAutomateValue = null)
                : base(genericFunction, autoSection, dynamicallyAutomateValue)
        {
        }

        public override double ScaleValue(double originalStartValue, double originalEndValue, double scaleFraction = 1, double? newStartValue = null)
        {
            double value = newStartValue ?? originalStartValue;
            // Scales geometrically: start 2, end 8, fraction 0.5 gives 2 × 4^0.5 = 4. A start of 0
            // has no ratio, so the value is held instead of becoming infinite or NaN.
            if (originalStartValue == 0)
            {
                return value;
            }
            return value * Math.Pow(originalEndValue / originalStartValue, scaleFraction);
        }
    }
}
