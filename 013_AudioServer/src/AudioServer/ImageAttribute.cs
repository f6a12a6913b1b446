/*
 * Real-valued assigner function shown downward in percent with a white LED; the caller supplies
 * its minimum, maximum and initial value. Each real input value is forwarded to the owning block's
 * GeneratePackage.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ImageAttribute : RealAssignerFunction
    {
        /// <summary>
        /// The block that receives every accepted input value.
        /// </summary>
        private readonly BuilderDictionary owner;

        public ImageAttribute(string name, AssignerRegularity regularity, int regular,
            int index, double minimum, double maximum, double initialValue, BuilderDictionary ownerBlock)
            : base(
                name, regularity, regular, index, DisplayAs.Downward, minimum, maximum, initialValue, double.NaN, double.NaN, double.NaN, double.NaN,
                InputValidity.Static, DisplayUnits.Percent, LedColourType.LedWhite, false)
        {
            owner = ownerBlock;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only RealValueEventArgs are forwarded; any other ValueEventArgs subtype, or null, is
            // ignored without error.
            if (e is RealValueEventArgs value)
            {
                owner.GeneratePackage(value.RealValue);
            }
        }
    }
}
