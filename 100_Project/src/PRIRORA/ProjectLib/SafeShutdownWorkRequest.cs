/*
 * Carries one item name as the first InputData element and, when executed, asks the client to
 * safely shut down that project item.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class SafeShutdownWorkRequest : ClientWorkRequest
    {
        public SafeShutdownWorkRequest(string itemName, 
                                          string proxyTagName)
            : base(proxyTagName)
        {
            Description = "Safe shutdown item " + itemName + " for " + proxyTagName;
            InputData.Add(new WorkElementStringData() { StringData = itemName });
        }

        // ReSharper disable once UnusedMember.Local
        private SafeShutdownWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            // A missing or non-string first element leaves item null. The next line then throws,
            // and Execute records ExecutedWithError with its generic message.
            var item = InputData.FirstOrDefault() as WorkElementStringData;
            string path = item.StringData;
            client.SafeShutdownProjectItem(path);
        }
    }
}
