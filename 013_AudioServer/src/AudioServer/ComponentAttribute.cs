/*
 * Builds a boolean function that starts true. It combines a switch assigner labelled "Play",
 * snapshot storage tied to the dictionary's AutoSection, and master/slave linking. A hardware
 * update calls DisposeProcess on the stored dictionary.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ComponentAttribute : BoolGenericFunction
    {
        #region Methods

        public ComponentAttribute(string nameToken, AssignerRegularity reasonCount, 
            int syncObjectLength, int activeKeywords, ResourceDictionary activeNames) : base(BoolValueEventArgs.True, false)
        {
            // This must be set before SetFunctions, because the storage argument reads
            // currentPath.AutoSection. A null activeNames throws at that read.
            currentPath = activeNames;
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, currentPath.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
            {
            currentPath.DisposeProcess();
        }

        #endregion

        #region Variables

        /// <summary>
        /// The only label given to the switch assigner.
        /// </summary>
        private static readonly string[] nextUri = { "Play" };
        private readonly ResourceDictionary currentPath;

        #endregion
    }
}
