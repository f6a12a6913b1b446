/*
 * Fetches the names of the client's permanent project items and returns them as a single
 * ProjectItemsNameData element in OutputData.
 */
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class GetProjectItemsWorkRequest : ClientWorkRequest
    {
        public GetProjectItemsWorkRequest(string proxyTagName) 
            : base(proxyTagName)
        {
            Description = "Get all items names for " + proxyTagName;
        }

        /// <summary>
        /// Private parameterless constructor, as in the other requests.
        /// </summary>
        private GetProjectItemsWorkRequest()
        {
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            // ToList materializes the names, so the output holds a concrete list rather than a
            // lazily evaluated sequence.
            var itemsData = new ProjectItemsNameData
            {
                ProjectItemNames = 
                    client.GetPermanentProjectItemsNames().ToList()
            };
            OutputData.Add(itemsData);
        }
    }
}
