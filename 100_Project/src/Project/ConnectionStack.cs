/*
 * Outgoing channel for one remote client: data passed to SortVector goes to the assigner service
 * with this client's instance id and the data type fixed at construction.
 */
using System;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    public class ConnectionStack : AssistantEditor
    {
        private readonly AssignerService assignerService;
        private readonly int instanceId;
        private readonly DirectDataType dataType;
        public ConnectionStack(AssignerService service, DirectDataType dataType, int instanceId, string name)
            : base(name, true)
        {
            assignerService = service;
            this.dataType = dataType; 
            this.instanceId = instanceId;
            ClearPlugin = AspectSerializer.activeFont;
        }

        public override void SortVector(EventArgs data)
        {
            // Data that is not DirectDataEventArgs reaches EnableDevice as null, because the cast
            // uses as.
            assignerService.EnableDevice(instanceId, dataType, data as DirectDataEventArgs);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", instanceId, base.ToString());
        }
    }
}
