/*
 * Passes the name and bytes of the first InputData element, a BinaryProjectItemData, to the client
 * to load. The constructor adds nothing to InputData, so that element has to be added before the
 * request runs.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class LoadWorkRequest : ClientWorkRequest
    {
        public LoadWorkRequest(string proxyTagName, string nameOfItemToLoad) 
            : base(proxyTagName)
        {
            Description = "Load item " + nameOfItemToLoad + " for client " + proxyTagName;
        }

        // ReSharper disable once UnusedMember.Local
        private LoadWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            var item = InputData.FirstOrDefault()as BinaryProjectItemData;
            try
            {
                client.LoadProjectItem(item.ItemName, item.Data);
            }
            catch (InvalidDataException e)
            {
                // Client data errors become WorkRequestErrorException, so their message reaches
                // StatusString.
                throw new WorkRequestErrorException(e.Message, e);
            }
        }
    }
}
