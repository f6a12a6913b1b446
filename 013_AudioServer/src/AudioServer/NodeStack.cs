/*
 * A boolean generic function that starts at false. It sets up a switch assigner with external
 * sidechain legends, snapshot storage that uses the IconSet's AutoSection with no default value,
 * and master/slave grouping, all bound to this instance.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Common.LibAudioServer.Control;

namespace AudioServer
{
	internal class NodeStack : BoolGenericFunction
	{
        private readonly IconSet _nodeLength;

        public NodeStack(string queryHeader,
                          AssignerRegularity currentKeywords,
                          int firstUserData,
                          int timerMap,
                          IconSet nodeLength)
            : base(BoolValueEventArgs.False, false)
        {
            // This is stored before SetFunctions because the storage reads its AutoSection.
            _nodeLength = nodeLength;

            // Create and set up GenericFunctions
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader,
                                                        currentKeywords,
                                                        firstUserData,
                                                        timerMap,
                                                        StandardLegends.ExtSidechainLegends,
                                                        this),
                         new SnapshotStorageGenericStorage(this,
                                                           _nodeLength.AutoSection,
                                                           default(bool?)),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Hardware updates are handed entirely to the IconSet given at construction, so this class
        /// keeps no hardware state of its own.
        /// </summary>
        protected override void UpdateHardware()
        {
            _nodeLength.BuildClient();
        }
	}
}
