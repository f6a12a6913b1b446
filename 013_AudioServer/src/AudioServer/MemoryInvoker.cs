/*
 * Exposes the binaural shelf frequency as an enum-valued function defaulting to Centre400Hz. The
 * constructor passes three parts to SetFunctions: an assigner with display labels, snapshot
 * storage on the owning NetworkTable's AutoSection, and master/slave grouping. UpdateHardware,
 * overridden for the base class, calls the table's UpdateBinauralShelfFreq to apply the chosen
 * value.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using AmbisonicsRegularArrayShelfFreqFunction = PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AmbisonicsRegularArrayShelfFreq>;

    // Function representing AmbisonicsRegularArrayShelfFreq
    internal class MemoryInvoker : AmbisonicsRegularArrayShelfFreqFunction
    {
        /// <summary>
        /// Default enum value passed to the base constructor.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq> optionsToken = EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq>.GetEnumValueEventArgs(
          AmbisonicsRegularArrayShelfFreq.Centre400Hz
                                                                     );

        /// <summary>
        /// Labels from shortest to longest, used by the assigner when displaying this parameter.
        /// </summary>
        internal static readonly string[] nextCategory = { "Freq", "Shelf Freq", "Binaural Shelf Freq" };

        readonly NetworkTable rootUserData;

        public MemoryInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTable activeNames)
          : base(optionsToken, null, false)
        {
            // Set ahead of SetFunctions because the snapshot storage reads AutoSection through it.
            this.rootUserData = activeNames;

            this.SetFunctions(new EnumGenericAssignerFunction<AmbisonicsRegularArrayShelfFreq>(nameToken,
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
            this.rootUserData.UpdateBinauralShelfFreq();
        }
    }
}
