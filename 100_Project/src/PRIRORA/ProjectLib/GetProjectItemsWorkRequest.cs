using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Returns the names of a client's permanent project items as one ProjectItemsNameData entry.
    /// </summary>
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
        /// No private parameterless constructor here, unlike the other requests.
        /// </summary>
        protected override void DoTheClientWork(IProjectClient client)
        {
            var itemsData = new ProjectItemsNameData
            {
                ProjectItemNames = 
                    client.GetPermanentProjectItemsNames().ToList()
            };
            OutputData.Add(itemsData);
        }
    }
}
