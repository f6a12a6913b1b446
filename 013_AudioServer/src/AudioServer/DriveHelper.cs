/*
 * Defines a read-only assigner function shown as a pan meter whose incoming real values are passed
 * straight to the held DeviceQueue through SortBookmark.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DriveHelper : RealAssignerFunction
    {
        // Constants
        public const double activeIdAndcurrentKeywords = -0.499;
        /// <summary>
        /// Together with the -0.499 constant above, this matches the literals passed to the base
        /// constructor, which does not reference these constants, so changing one means changing
        /// both.
        /// </summary>
        public const double lockCollectionAndcurrentKeywords = +0.499;

        // Fields
        private readonly DeviceQueue managerTokenAndcurrentKeywords;

        // Constructors
        public DriveHelper(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DeviceQueue nodeLength) : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.VuMeter1Pan, 0, -0.499, 0.499, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.ReadOnly, DisplayUnits.Created, LedColourType.Off)
        {
            managerTokenAndcurrentKeywords = nodeLength;
        }

        // Methods
        protected override void Input(ValueEventArgs e)
        {
            // Any event that is not a RealValueEventArgs yields null here and is dropped without
            // effect.
            var currentElement = e as RealValueEventArgs;
            if (currentElement != null)
                managerTokenAndcurrentKeywords.SortBookmark(currentElement.RealValue);
        }
    }
}
