/*
 * Exposes the binaural HRTF data set as an enum-valued function with MitCompact as its default.
 * The constructor wires three parts through SetFunctions: an assigner with its display labels, a
 * snapshot store bound to the owning NetworkTable's AutoSection, and master/slave grouping. The
 * UpdateHardware override asks that same table to apply the HRTF selection.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using AmbisonicsBinauralHrtfDataFunction = PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AmbisonicsBinauralHrtfData>;

    // Function representing AmbisonicsBinauralHrtfData
    internal class FormQueue : AmbisonicsBinauralHrtfDataFunction
    {
        /// <summary>
        /// Default value supplied to the base constructor.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsBinauralHrtfData> optionsToken = EnumValueEventArgs<AmbisonicsBinauralHrtfData>.GetEnumValueEventArgs(
          AmbisonicsBinauralHrtfData.MitCompact
                                                                     );

        /// <summary>
        /// Display labels, shortest first, handed to the enum assigner.
        /// </summary>
        internal static readonly string[] nextCategory = { "HRTF", "HRTF data", "Binaural HRTF data" };

        readonly NetworkTable rootUserData;

        public FormQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTable activeNames)
          : base(optionsToken, null, false)
        {
            // Must be assigned before SetFunctions, since the snapshot storage takes its
            // AutoSection from this reference.
            this.rootUserData = activeNames;

            this.SetFunctions(new EnumGenericAssignerFunction<AmbisonicsBinauralHrtfData>(nameToken,
              reasonCount,
              syncObjectLength,
              activeKeywords,
              nextCategory,
              this,
              PRIRORA.NetworkTypes.DisplayAs.DisplayAsEnum),
              new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
              new LinkToMasterSlaveGenericGrouping(this)
              );
        }

        void DeployAssistant() { }

        protected override void UpdateHardware()
        {
            this.rootUserData.UpdateBinauralHrtfData();
        }
    }
}
