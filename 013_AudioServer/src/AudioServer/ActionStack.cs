/*
 * Exposes the binaural virtual speaker array as an enum-valued function whose default is
 * TwoDimRegular4. The constructor gives the base three things: an assigner function carrying the
 * display labels, a snapshot store tied to the owning NetworkTable's AutoSection, and a
 * master/slave grouping. UpdateHardware is the override the base class calls, and it forwards to
 * the NetworkTable so the table pushes the current array choice on to the hardware.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using AmbisonicsBinauralVirtualSpeakerArrayFunction = PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AmbisonicsBinauralVirtualSpeakerArray>;

    // Function representing AmbisonicsBinauralVirtualSpeakerArray
    internal class ActionStack : AmbisonicsBinauralVirtualSpeakerArrayFunction
    {
        /// <summary>
        /// Default enum value handed to the base constructor.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray> optionsToken = EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray>.GetEnumValueEventArgs(
          AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular4
                                                                     );

        /// <summary>
        /// Labels ordered from shortest to longest, given to the assigner function for display of
        /// this parameter.
        /// </summary>
        internal static readonly string[] nextCategory = { "VSpk", "Virt Spkrs", "Binaural Virtual Speaker Array" };

        readonly NetworkTable rootUserData;

        public ActionStack(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTable activeNames)
          : base(optionsToken, null, false)
        {
            // Stored before SetFunctions runs, because the snapshot storage built there reads
            // AutoSection from this table.
            this.rootUserData = activeNames;

            this.SetFunctions(new EnumGenericAssignerFunction<AmbisonicsBinauralVirtualSpeakerArray>(nameToken,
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
            this.rootUserData.UpdateBinauralVirtualSpeakerArray();
        }
    }
}
