/*
 * Defines an enum-valued generic function over PrimarySourceExpanderDetectorMode, defaulting to
 * MaximumPeakLevel. It registers an enum assigner with two labels, a snapshot storage and a
 * master-slave link grouping, and on each hardware update only calls AllocateProcess on the held
 * IconSet.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The default instance declared first is public and static, so it is shared by every
    /// MenuContext and can be read from outside the class.
    /// </summary>
    internal class MenuContext : EnumGenericFunction<PrimarySourceExpanderDetectorMode>
    {
        // Constants
        public static readonly EnumValueEventArgs<PrimarySourceExpanderDetectorMode> currentCancel = new EnumValueEventArgs<PrimarySourceExpanderDetectorMode>(PrimarySourceExpanderDetectorMode.MaximumPeakLevel);
        private static readonly string[] childSession = { "Mode", "Detector Mode" };

        // Fields
        private readonly IconSet wrapperLength;

        // Constructors
        public MenuContext(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, IconSet nodeLength) : base(currentCancel, null, false)
        {
            wrapperLength = nodeLength;

            SetFunctions(
                      new EnumGenericAssignerFunction<PrimarySourceExpanderDetectorMode>(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this, DisplayAs.NumericInteger1),
                      new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
                      new LinkToMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        protected override void UpdateHardware()
        {
            wrapperLength.AllocateProcess();
        }
    }
}
