/*
 * Asks the client to save one project item, named by the first InputData element, in the mode
 * chosen at construction. The resulting bytes go into OutputData as a SaveableBinaryItemData
 * tagged with the proxy client name.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class SaveWorkRequest : ClientWorkRequest
    {
        [ProtoMember(1)]
        [DataMember]
        private readonly SaveRequestDataMode m_dataMode;

        public SaveWorkRequest(string itemName,
                                  string proxyTagName,
                                  SaveRequestDataMode mode)
            : base(proxyTagName)
        {
            m_dataMode = mode;
            Description = $"{mode} {itemName} for {proxyTagName}";
            InputData.Add(new WorkElementStringData() {StringData = itemName});
        }

        // ReSharper disable once UnusedMember.Local
        private SaveWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            byte[] data = null;

            // Unlike the other single-item requests, a missing or non-string first element is
            // skipped without an error.
            if (InputData.FirstOrDefault() is WorkElementStringData item)
            {
                string path = item.StringData;
                data = client.SaveProjectItem(path, m_dataMode);
            }

            // If the client returns null, no output is added, and Status still ends up ExecutedOk.
            if (data != null)
            {
                OutputData.Add(new SaveableBinaryItemData(ProxyClientTagName, data));
            }
        }
    }
}
