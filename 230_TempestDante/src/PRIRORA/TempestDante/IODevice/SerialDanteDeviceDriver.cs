using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using DialogTokenDriveConverter = PRIRORA.TempestDante.IODevice.SerialConnection;
using DomainSerializerDriveConverter = PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for a Dante Driver, that associates a serial connection to control an external device.
    /// </summary>
    public abstract class SerialDanteDeviceDriver : DanteDeviceDriver, DomainSerializerDriveConverter, IHostsSerialConnection
    {
        #region Properties

        /// <inheritdoc />
        public abstract bool IsConnectionAllowed { get; }

        /// <inheritdoc />
        protected abstract string ConnectionAllowedDebugString { get; }

        /// <inheritdoc />
        protected abstract string ConnectionAddress { get; set; }

        /// <inheritdoc />
        protected abstract int ConnectionPort { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sends a message to query for the given value for this driver's connection.
        /// </summary>
        /// <param name="command">The driver's name for the control whose value we want to get.</param>
        /// <returns>True if the command was sent; false if it failed (not online, null command, etc.)</returns>
        public abstract bool SendGetMessage(string command);

        /// <summary>
        /// Sends a message to set a value for this driver's connection.
        /// </summary>
        /// <param name="parameter">The driver's name for the control whose value we want to set.</param>
        /// <param name="value">The value to be set.</param>
        /// <returns>True if the command was sent; false if it failed (not online, null command, etc.)</returns>
        public abstract bool SendSetMessage(string parameter, string value);

        /// <summary>
        /// Uses a copy of the tokenizer to parse out tokens and update the parameter.
        /// </summary>
        /// <param name="message">The Message from the matrix.</param>
        protected abstract bool ParseAndProcessMessage(string message);

        /// <summary>
        /// Combines all of the messages into one string, with whatever decorations might be necessary --
        /// Telnet could use delimiter characters; Yamaha might use line delimiters, etc.
        /// </summary>
        /// <param name="messages">List of messages to be concatenated.</param>
        /// <param name="data">The buffer containing all of the messages.</param>
        /// <returns>True if the concatenation was successful, false otherwise.</returns>
        protected abstract bool BuildData(IEnumerable<string> messages, out string data);

        /// <summary>
        /// Converts the dataToParse char array into a string array of messages.
        /// </summary>
        /// <param name="dataToParse">The data to parse into messages.</param>
        /// <param name="messages">The buffer containing all of the messages .</param>
        /// <returns>True if there where messages parsed, false otherwise.</returns>
        protected abstract bool ProcessData(string dataToParse, out string[] messages);

        #endregion Methods

        #region Private Data

        /// <summary>
        /// Stores a copy of the serial object to set and get connection details
        /// </summary>
        private readonly DialogTokenDriveConverter serialConnection = new DialogTokenDriveConverter();

        /// <summary>
        /// Stores a copy of all of the device parameters that need to have updates posted for them.
        /// Token is the parameter name; Value is the parameter object.
        /// </summary>
        private readonly Dictionary<string, DeviceParameter> registeredParameters = new Dictionary<string, DeviceParameter>();

        #endregion

        #region Initialization and Disposal

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="host">Host that the device is associated with.</param>
        /// <param name="indexOnHost">The index of the connection as it is stored on the host.</param>
        protected SerialDanteDeviceDriver(IHostsDevices host, ushort indexOnHost) :
            base(host, indexOnHost)
        {
            //Hook up to the serial connection object so that we can process the messages we get back.
            serialConnection.SetDataHandler(OnDataReceived);
            // Connection changes go through OnConnectionChanged to HandleConnectionStateChanged,
            // and from there to UpdateSerialParameters.
            serialConnection.ConnectionChanged += OnConnectionChanged;
        }

        /// <inheritdoc />
        public override void BuildConMonDeviceHost()
        { }

        /// <inheritdoc />
        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            // A null gateway means this driver uses no ConMon messaging. Control goes over the
            // serial link instead.
            return null;
        }

        #endregion Initialization and Disposal

        string DomainSerializerDriveConverter.ConnectionAllowedDebugString => ConnectionAllowedDebugString;

        DialogTokenDriveConverter DomainSerializerDriveConverter.ProcessDirectoryAndReplaceDomain => serialConnection;

        string DomainSerializerDriveConverter.ConnectionAddress
        {
            get => ConnectionAddress;
            set => ConnectionAddress = value;
        }

        int DomainSerializerDriveConverter.ConnectionPort
        {
            get => ConnectionPort;
            set => ConnectionPort = value;
        }

        #region Port Related Methods

        private void UpdateSerialParameters()
        {
            System.Collections.Generic.List<DeviceParameter> serialParameters = new System.Collections.Generic.List<DeviceParameter>();

            // Serial parameters come from the device itself and from every input of the audio
            // subhost. Outputs are not included.
            serialParameters.AddRange(Parameters.Where(parameter => parameter is ISerialDeviceParameter));

            DeviceIOCollection subHostWrapper = GetDeviceIOCollection(SubHostId.Audio);
            if (subHostWrapper != null)
            {
                foreach (DanteDeviceIO io in subHostWrapper.Inputs.Cast<DanteDeviceIO>())
                {
                    serialParameters.AddRange(io.DeviceParameters.Where(parameter => parameter is ISerialDeviceParameter));
                }
            }

            bool isSerialConnected = serialConnection.IsConnected;

            // Parameters become read-only and disabled while the link is down. When the link is
            // up, each one is refreshed from the unit.
            serialParameters.ForEach(parameter => parameter.UpdateReadOnly("IsSerialConnected", !isSerialConnected, true));
            serialParameters.ForEach(parameter => parameter.IsEnabled = isSerialConnected);
            serialParameters.OfType<ISerialDeviceParameter>().ForEach(parameter => parameter.TryRefreshValueFromHost());
        }

        #endregion

        #region BaseClass Interaction

        /// <inheritdoc />
        protected override void HandleBuiltAndRegisteredIO()
        {
            base.HandleBuiltAndRegisteredIO();

            //When there is a Device IO update the Serial Connected parameters.
            UpdateSerialParameters();
        }

        /// <inheritdoc />
        protected override void HandleIsOnlineChanged()
        {
            // The connection is restarted before the base class handles the online change, so it
            // already follows the new online state.
            RestartConnection();
            base.HandleIsOnlineChanged();
        }

        /// <summary>
        /// Invoked when the connection is allowed flag has changed.
        /// </summary>
        protected virtual void HandleConnectionAllowedChanged()
        {
            RestartConnection();
        }

        /// <summary>
        /// Invoked when the connection address has changed.
        /// </summary>
        protected virtual void HandleConnectionAddressChanged()
        {
            RestartConnection();
        }

        /// <summary>
        /// Invoked when the connection port has changed.
        /// </summary>
        protected virtual void HandleConnectionPortChanged()
        {
            RestartConnection();
        }

        /// <summary>
        /// This is called when the Connection to the device changes.
        /// </summary>
        protected virtual void HandleConnectionStateChanged(bool isConnected)
        {
            UpdateSerialParameters();
        }

        /// <inheritdoc />
        bool IHostsSerialConnection.IsConnected => serialConnection.IsConnected;

        #endregion BaseClass Interaction

        #region Serial Connection Data

        /// <summary>
        /// This is called when the connection event has fired.
        /// </summary>
        /// <param name="sender">Who is sending the event.</param>
        /// <param name="e">Any arguments passed with the event.</param>
        private void OnConnectionChanged(object sender, EventArgs e)
        {
            // The null check keeps disposal-time events from throwing. A missing connection counts
            // as disconnected.
            HandleConnectionStateChanged(serialConnection?.IsConnected ?? false);
        }

        /// <summary>
        /// Registers the parameter with the given name, so that when the value for that command name
        /// is received the value is updated with the new value.
        /// </summary>
        /// <param name="parameterName">The device's name for the parameter whose value we will get.</param>
        /// <param name="parameter">The parameter object.</param>
        /// <returns>True if the registration worked; false otherwise.</returns>
        public bool RegisterForParameterUpdates(string parameterName, DeviceParameter parameter)
        {
            // Dictionary.Add throws on a duplicate trimmed name, so each parameter name can be
            // registered only once.
            if (parameterName == null) return false;

            // Names are trimmed here and on lookup, so surrounding whitespace in device replies
            // still matches.
            registeredParameters.Add(parameterName.Trim(), parameter);

            return true;
        }

        /// <summary>
        /// Retrieves the parameter object for the given command name.
        /// </summary>
        /// <param name="parameterName">The command name for the parameter.</param>
        /// <param name="parameter">If the name matches a registered parameter, this will be the parameter; otherwise, it will be null.</param>
        /// <returns>True if the parameterName matches a registered parameter.</returns>
        protected bool TryGetRegisteredParameterForName(string parameterName, out DeviceParameter parameter)
        {
            parameter = null;

            if (parameterName == null) return false;

            return registeredParameters.TryGetValue(parameterName.Trim(), out parameter);
        }

        /// <summary>
        /// This is the function that matches the delegate for receiving serial operation.
        /// </summary>
        /// <param name="data">The string received</param>
        private void OnDataReceived(string data)
        {
            string[] messages;

            // One received chunk may hold several messages. A malformed message is traced, and the
            // messages after it are still processed.
            if (ProcessData(data, out messages))
            {
                foreach (string message in messages)
                {
                    if (!ParseAndProcessMessage(message))
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback: Malformed Message");
                    }
                }
            }
        }

        private void RestartConnection()
        {
            // Any existing link is always dropped without retry first, so changing the address,
            // port or permission never leaves a stale connection.
            serialConnection?.Disconnect();

            // A connection is started only when it is allowed, the device is online and the
            // address is not blank. Port 0 is not checked here.
            if (IsConnectionAllowed && IsOnline && !string.IsNullOrWhiteSpace(ConnectionAddress))
            {
                serialConnection?.Connect(ConnectionAddress, ConnectionPort);
            }
        }

        /// <summary>
        /// Send Data to the server from a client.
        /// </summary>
        /// <param name="dataToSend">The message Data to be sent.</param>
        protected void SendData(string dataToSend)
        {
            serialConnection?.SendData(dataToSend);
        }

        #endregion Serial Connection Data

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    //Clean up the dictionary used to store registered parameters.
                    registeredParameters.Clear();

                    //Disconnect from the connection event.
                    serialConnection.ConnectionChanged -= OnConnectionChanged;

                    //Stop having the buffers call if we are gone.
                    serialConnection?.SetDataHandler(null);

                    //Clear the connection settings and disconnect.
                    ConnectionAddress = null;
                    // The address and port are cleared before the disconnect, so a later
                    // RestartConnection cannot reconnect. The event and data callbacks are already
                    // detached, so this disconnect notifies nothing.
                    ConnectionPort = 0;
                    serialConnection?.Disconnect();
                }
            }
            finally
            {
                // The base class is disposed even if the cleanup above throws.
                base.Dispose(disposing);
            }
        }
    }
}
