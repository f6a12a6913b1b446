/*
 * Carries one item name as the first InputData element and, when executed, calls the client's wait
 * for safe shutdown completion of that item.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class WaitForSafeShutdownCompletionWorkRequest : ClientWorkRequest
    {
        public WaitForSafeShutdownCompletionWorkRequest(string itemName, string proxyTagName)
            : base(proxyTagName)
        {
            Description = "Wait for asynchronous tasks on item " + itemName;
            InputData.Add(new WorkElementStringData() { StringData = itemName });
        }

        // ReSharper disable once UnusedMember.Local
        private WaitForSafeShutdownCompletionWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            // A missing or non-string first element gives a null item. The next line then throws,
            // which Execute reports as ExecutedWithError.
            var item = InputData.FirstOrDefault() as WorkElementStringData;
            string path = item.StringData;
            client.WaitForSafeShutdownCompletion(path);
        }
    }
}
