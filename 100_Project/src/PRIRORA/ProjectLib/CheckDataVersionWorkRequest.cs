/*
 * Sends each binary project item in InputData to the client for a data version check, one call per
 * item in list order. Elements of other types are skipped, and an empty list makes no calls.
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
    public class CheckDataVersionWorkRequest : ClientWorkRequest
    {
        public CheckDataVersionWorkRequest(string proxyTagName) 
            : base(proxyTagName)
        {
            Description = "Check data version for " + proxyTagName;
        }

        // ReSharper disable once UnusedMember.Local
        private CheckDataVersionWorkRequest()
        {
            // for protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            try
            {
                var binaryData = InputData.OfType<BinaryProjectItemData>().ToList();
                foreach (var item in binaryData)
                {
                    client.CheckProjectItemDataVersion(item.ItemName, item.Data);
                }
            }
            catch (InvalidDataException e)
            {
                // Rethrowing as WorkRequestErrorException lets Execute use this message as
                // StatusString instead of its generic text, with the original kept as the inner
                // exception.
                throw new WorkRequestErrorException(e.Message, e);
            }
        }
    }
}
