/*
 * Carries one item name as the first InputData element. When executed, it waits for the client to
 * finish loading that item and then clears the item's unsaved status flag.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [DataContract]
    [ProtoContract]
    public class WaitForLoadCompletionWorkRequest : ClientWorkRequest
    {
        public WaitForLoadCompletionWorkRequest(string itemName,
                                          string proxyTagName)
            : base(proxyTagName)
        {
            Description = "Wait for asynchronous tasks on item " + itemName;
            InputData.Add(new WorkElementStringData() { StringData = itemName });
        }

        // ReSharper disable once UnusedMember.Local
        private WaitForLoadCompletionWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            var item = InputData.FirstOrDefault() as WorkElementStringData;
            string path = item.StringData;
            client.WaitForLoadCompletion(path);
            // Runs only after the wait call returns; if the wait throws, the flag is left as it
            // was.
            client.ClearUnsavedStatusFlag(path);
        }
    }
}
