/*
 * A channel over an AssignerClient for one direct data type. It sends data through the client and
 * passes incoming data of that type to UnregisterProcess. Its CleanTextFile flag follows the
 * client's connection events, and sending throws while the flag is False.
 */
namespace Project
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;

    public class TemplateCollection : MenuLayout
    {
        private readonly AssignerClient _assignerClient;

        private readonly DirectDataType _ourDirectDataType;

        public TemplateCollection(AssignerClient assignerClient, DirectDataType dataType, bool registerForCallback)
            : base(assignerClient.Name + " ClientCommsChan " + dataType, registerForCallback)
        {
            this._ourDirectDataType = dataType;
            this._assignerClient = assignerClient;

            // The flag is not set here. Until the first connection event it keeps whatever value
            // the base constructor gave it.
            this._assignerClient.ConnectionChanged += this.ConnectionChanged;
            this._assignerClient.RegisterDirectDataHandler(this._ourDirectDataType, this.CallbackProcess);
        }

        public override void FindDockingPane(EventArgs args)
        {
            // Only False blocks sending; any other value lets the send go ahead.
            if (this.CleanTextFile == ConditionStream.False)
            {
                throw new CommunicationException("AssignerClientCommsChannel.SendData: CommsChannel is Closed!");
            }

            this._assignerClient.SendDirectData(this._ourDirectDataType, args as DirectDataEventArgs);
        }

        private void ConnectionChanged(object sender, ConnectionDataValueEventArgs e)
        {
            // Only the first connection is read. An empty list, or an entry that is not
            // ServerConnectionData, leaves the flag unchanged.
            var connection = e.Connections.FirstOrDefault() as ServerConnectionData;

            if (connection == null)
            {
                return;
            }

            this.CleanTextFile = connection.ServerStatus == ServerConnectionStatus.Connected ? ConditionStream.True : ConditionStream.False;
        }

        private void CallbackProcess(DirectDataEventArgs e)
        {
            this.UnregisterProcess(e);
        }
    }
}
