/*
 * Asks the client to switch to interactive GC mode. It carries no input data and produces no
 * output.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    internal class SetInteractiveGcModeWorkRequest : ClientWorkRequest
    {
        public SetInteractiveGcModeWorkRequest()
        {
        }

        /// <summary>
        /// The item name is used only in Description.
        /// </summary>
        public SetInteractiveGcModeWorkRequest(string itemName)
        {
            Description = "Set interactive GC mode for " + itemName;
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            client.SetInteractiveGcMode();
        }
    }
}
