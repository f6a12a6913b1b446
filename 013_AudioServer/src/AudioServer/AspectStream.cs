/*
 * Boolean generic function whose parts are supplied through SetFunctions: a switch assigner with
 * the single label "Play", snapshot storage over the queue's AutoSection, and master/slave
 * grouping; each hardware update calls ChangeDrive on the held queue.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AspectStream : BoolGenericFunction
    {
        private static readonly string[] switchLabels = new[]
        {
            "Play"
        };

        private readonly XmlFileQueue playbackDevice;

        public AspectStream(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap,
            XmlFileQueue nodeLength)
            : base(BoolValueEventArgs.True, false)
        {
            // Assigned before SetFunctions because the storage argument reads
            // playbackDevice.AutoSection.
            playbackDevice = nodeLength;

            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
                    switchLabels, this),
                new SnapshotStorageGenericStorage(this, playbackDevice.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            playbackDevice.ChangeDrive();
        }
    }
}
