/*
 * Defines a real-valued generic function that keeps the supplied attribute object and registers a
 * knob assigner, snapshot storage and master/slave grouping, each bound back to this instance. The
 * storage is built from the attribute's AutoSection, and hardware updates go to the same attribute
 * through CopyEmulator, so that object is shared by storage and output.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{

    /// \internal
    class AssistantOptions : RealGenericFunction
    {
        #region Constants

        /// <summary>
        /// Created once and shared by every instance, then passed as the first argument to the base
        /// constructor.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(2);

        #endregion


        #region Member Variables

        private readonly TeltanexAttribute rootUserData;

        #endregion


        #region Constructors

        public AssistantOptions( string nameToken, AssignerRegularity reasonCount, int syncObjectLength,  int activeKeywords, TeltanexAttribute activeNames )
            :
            base( windowCount, 0.5, 10.00, double.NaN, double.NaN, false )
        {
            // This must be assigned before SetFunctions, because the storage argument reads
            // AutoSection from this field, and a null attribute would throw there.
            rootUserData = activeNames;

            SetFunctions(
                /* Knob Function */
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, 
                                                      activeKeywords, DisplayAs.DisplayAsGain, StandardLegends.BandwidthLegends, this, false,
                                                      ScaleType.Linear, double.NaN, double.NaN, 
                                                      1.0, DisplayUnits.DisplayUnitsHz,
                                                      KnobGenericAssignerFunction.LinkBehaviour.Independent,
                                                      false, false, 1.0  ),

                /* Storage */
                new SnapshotStorageGenericStorage( this, rootUserData.AutoSection ),

                /* Grouping */
                new LinkToMasterSlaveGenericGrouping( this ) );
        }

        #endregion

        #region Methods
        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Hardware updating is delegated entirely to the attribute object supplied at
            // construction.
            rootUserData.CopyEmulator();
        }
        #endregion
    }
}
