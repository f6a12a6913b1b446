namespace PRIRORA.DawControl
{
    /// <summary>
    /// These may not be called, and may not be unique per index
    /// </summary>
    /// <remarks>
    /// rather than making it return an observable, which would be easier to unscubscribe from and permit using the GUI thread to run callbacks, this directly accepts a callback. It is more
    /// efficient this way and since the need is for lots of access to callbacks, callback queues could become a problem.
    /// </remarks>
    public interface IDawActionHandler
    {
        /// <summary>
        /// defaultIncomingMessagePortBehaviour decides how a message spreads across ports when the
        /// callback gave none.
        /// </summary>
        void ExecuteAction(DawControlMessage msg, int portChan, DawControlValue value, IncomingMessagePortBehaviour defaultIncomingMessagePortBehaviour);

        /// <summary>
        /// A null behaviour means the default passed to ExecuteAction is used.
        /// </summary>
        void RegisterCallback(DawControlMessage msg, int portChan, ValueCallback valueCallback, IncomingMessagePortBehaviour? incomingMessagePortBehaviour);

        void RegisterCallback(DawControlMessage msg, int portChan, PortChanValueCallback portChanValueCallback, IncomingMessagePortBehaviour? incomingMessagePortBehaviour);
    }

    public interface IManagesDawPorts
    {
        /// <summary>
        /// Lets a message arriving on one port reach every port connected to the same host.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum);

        CallbackDawActionHandler GetCallbackDawActionHandler(int portNum);
    }

    /// <summary>
    /// How to spread incoming messages across different ports.
    /// </summary>
    public enum IncomingMessagePortBehaviour
    {
        /// <summary>Pass call through</summary>
        StraightThrough,

        /// <summary>apply to port 0 only</summary>
        FirstPortUpdatesAll
    }

    /// <summary>
    /// Chooses which ports an outgoing message is sent on.
    /// </summary>
    public enum OutgoingMessagePortBehaviour
    {
        /// <summary>Straight through to the controller given to the MessageRouter</summary>
        StraightThrough,

        /// <summary>send on first port in MessageRouter's list of ports</summary>
        SendOnFirstPort,

        /// <summary>Send on all ports in MessageRouter's list of ports</summary>
        SendOnAllPorts
    }

    /// <summary>
    /// Generic port/channel matching callback called with a parameter equaling the value of the control surface's setting.
    /// The callback knows what values it should expect.
    /// </summary>
    /// <param name="value">The value to be applied.</param>
    public delegate void ValueCallback(DawControlValue value);

    /// <summary>
    /// Receives the port and channel too, so one callback can serve many ports and channels.
    /// </summary>
    public delegate void PortChanValueCallback(int port, int portChan, DawControlValue value);
}
