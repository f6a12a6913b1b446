/*
 * Asks the client to switch to low latency GC mode. It carries no input data and produces no
 * output.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    internal class SetLowLatencyGcModeWorkRequest : ClientWorkRequest
    {
        private const double s_statusTimeout = 40.0;

        public SetLowLatencyGcModeWorkRequest()
        {
        }

        public SetLowLatencyGcModeWorkRequest(string itemName)
        {
            Description = "Set low latency GC mode for " + itemName;
            // Raises the status timeout from the default 15 seconds to 40, but only for requests
            // built with an item name.
            SetCustomStatusTimeout(s_statusTimeout);
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            client.SetLowLatencyGcMode();
        }
    }
}
