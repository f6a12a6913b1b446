/*
 * Carries one item name, which the constructor stores as the first InputData element, and asks the
 * client to clear that project item when executed.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class ClearWorkRequest : ClientWorkRequest
    {
        public ClearWorkRequest(string itemName,
                                string proxyTagName)
            : base(proxyTagName)
        {
            Description = "Clear item " + itemName + " for " + proxyTagName;
            InputData.Add(new WorkElementStringData() { StringData = itemName });
        }

        // ReSharper disable once UnusedMember.Local
        private ClearWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            // Empty InputData or a first element of another type gives a null item. The next line
            // then throws, and Execute reports ExecutedWithError.
            var item = InputData.FirstOrDefault() as WorkElementStringData;
            string path = item.StringData;
            client.ClearProjectItem(path);
        }
    }
}
