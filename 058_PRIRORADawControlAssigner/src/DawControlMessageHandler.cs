using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DawControl.Assigner
{
    public class DawControlMessageHandler
    {
        public event EventHandler<DawInputEventArgs> InputReceived;

        private readonly DawControlMessage dawControlMessage;
        private readonly OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour;

        private readonly int portNum;
        private readonly int portChannel;

        /// <summary>
        /// Registration with the manager's callback handler happens in the constructor, so
        /// TheDawControlManager must already exist when a handler is created.
        /// </summary>
        public DawControlMessageHandler(DawControlMessage dawControlMessage, AssignerRegularity regularity,
            int regular,
            OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour = null,
            IncomingMessagePortBehaviour? incomingMessagePortBehaviour = null)
        {
            this.dawControlMessage = dawControlMessage;
            this.outgoingMessagePortBehaviour = outgoingMessagePortBehaviour;
            
            // The regular is turned into a port and channel once; sending and receiving both use
            // this pair.
            portNum = DawPortChanMapping.GetPortNum(regularity, regular);
            portChannel = DawPortChanMapping.GetPortChannel(regularity, regular);

            DawControlManager.TheDawControlManager.GetCallbackDawActionHandler(portNum)
                .RegisterCallback(dawControlMessage, portChannel, NotifyAssignerFunction, incomingMessagePortBehaviour);
        }

        private void OnInputReceived(DawControlValue value)
        {
            InputReceived?.Invoke(this, new DawInputEventArgs(dawControlMessage, value));
        }

        public void SendMessage(DawControlValue value, out bool? tallyExpected)
        {
            // A null outgoing behaviour lets the port's protocol handler choose the destination
            // ports.
            DawControlManager.TheDawControlManager.SendMessage(portNum, portChannel, dawControlMessage, value,
                out tallyExpected, outgoingMessagePortBehaviour);
        }

        /// <summary>
        /// Handle incoming DAW protocol callbacks
        /// </summary>
        /// <param name="value"></param>
        private void NotifyAssignerFunction(DawControlValue value)
        {
            // Forward FB from DAW to our own registered receiver. 
            // Note that our regularity is the one of the first port associated with this daw protocol.
            // But in reality these may occur on other daw ports, since all ports are mapped to same assigner always. 
            OnInputReceived(value);
        }
    }
}
