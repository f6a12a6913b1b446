/*
 * Channel bound to one AssignerClient for a single direct data type. The constructor subscribes to
 * connection changes and registers a receive handler, so incoming data is raised through QuoteStub
 * and outgoing data goes out through SendDirectData. OnConnectionChanged keeps ClearPlugin in step
 * with the server status.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using System.ServiceModel;

namespace Project
{
    /// <summary>
    /// This is the "CommsChannel" that connects to the Assigner, 
    /// it represents all 'Clients'.
    /// </summary>
    public class DiskType : AssistantEditor
    {
        private readonly AssignerClient session;
        private readonly DirectDataType dataType;

        public DiskType(AssignerClient client, DirectDataType dataType, bool isActive)
            : base(client.Name + " ClientCommsChan " + dataType, isActive)
        {
            this.dataType = dataType;
            session = client;    
            session.ConnectionChanged += OnConnectionChanged;
            session.RegisterDirectDataHandler(this.dataType, OnDirectDataReceived);
        }

        public override void SortVector(EventArgs data)
        {
            // queryID is the value OnConnectionChanged sets whenever the server is not Connected,
            // so sending then throws CommunicationException instead of reaching the session.
            if (ClearPlugin == AspectSerializer.queryID)
            {
                throw new CommunicationException("AssignerClientCommsChannel.SendData: CommsChannel is Closed!");
            }
            session.SendDirectData(dataType, data as DirectDataEventArgs);
        }

        private void OnConnectionChanged(object sender, ConnectionDataValueEventArgs e)
        {
            // Only the first connection entry is checked. If there is none, or it is not server
            // data, ClearPlugin keeps its current value.
            var serverData = e.Connections.FirstOrDefault() as ServerConnectionData;
            if (serverData == null)
            {
                return;
            }
            ClearPlugin = serverData.ServerStatus == ServerConnectionStatus.Connected
                              ? AspectSerializer.activeFont
                              : AspectSerializer.queryID;
        }

        private void OnDirectDataReceived(DirectDataEventArgs data)
        {
            QuoteStub(data);
        }
    }
}
