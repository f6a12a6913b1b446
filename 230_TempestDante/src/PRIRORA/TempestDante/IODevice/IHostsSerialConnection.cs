using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice
{
    #region IHostsSerialConnection

    /// <summary>
    /// <b>Thread-safe.</b>
    /// Provides services to SPI clients (<see cref="SerialDeviceDriver"/>s) that allow them to perform UART-related
    /// operations via the serial connection host, opening the connection if necessary. 
    /// </summary>
    public interface IHostsSerialConnection
    {
        /// <summary>
        /// <c>true</c> if the serial connection host is successfully connected to the serial port. 
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// <c>true</c> if a serial client is currently allowed to attempt to open the serial connection to the host;
        /// <c>false</c> otherwise. 
        /// </summary>
        bool IsConnectionAllowed { get; }

        #region Sending & Receiving

        /// <summary>
        /// Registers the given <paramref name="parameter"/> with the serial connection host to receive IO updates via
        /// the SPI bus for the given <paramref name="parameterName"/>. 
        /// </summary>
        /// <param name="parameterName">
        /// A <see cref="string"/> that uniquely identifies the given <paramref name="parameter"/> in the context of
        /// the serial process communicating with the hardware (DSP). This is the means by which a tokenized result
        /// is interpreted and used to update a specific <paramref name="parameter"/> if it has been registered
        /// with this host. Usually the name of the <see cref="DeviceParameter"/>. 
        /// </param>
        /// <param name="parameter">
        /// The <see cref="SerialDeviceParameter"/> that has a means of updating it's <see cref="IoState"/> from values
        /// given by the host. 
        /// </param>
        /// <returns>
        /// <c>true</c> if no other <paramref name="parameter"/> has been registered with this host in the
        /// context of <paramref name="parameterName"/>; <c>false</c> otherwise. 
        /// </returns>
        bool RegisterForParameterUpdates(string parameterName, DeviceParameter parameter);

        /// <summary>
        /// Sends a GET message for the parameter specified by <paramref name="parameterName"/> over the SPI bus. If
        /// the device connection has been established, immediately returns as there is no guarantee when the response
        /// will be available. If a connection has not been established, this method will block until a connection 
        /// succeeds to guarantee that the message was sent. The connection process does <i>not</i> necessarily mean
        /// that the requested value will be usable. 
        /// </summary>
        /// <param name="parameterName">
        /// The name of the parameter to GET (this should likely be whatever key parameters were registered with when
        /// <see cref="RegisterForParameterUpdates"/> was called).
        /// </param>
        /// <returns><c>true</c> if the message was sent; <c>false</c> otherwise. </returns>
        bool SendGetMessage(string parameterName);

        /// <summary>
        /// Sends a SET message for the parameter specified by <paramref name="parameterName"/> over
        /// the SPI bus. If the device connection has been established, immediately returns as there is no guarantee
        /// when the response will be available. If a connection has not been established, this method will block until
        /// a connection succeeds to guarantee that the message was sent. 
        /// </summary>
        /// <param name="parameterName">
        /// The name of the parameter to SET (this should likely be whatever key parameters were registered with when
        /// <see cref="RegisterForParameterUpdates"/> was called).
        /// </param>
        /// <param name="value">The new desired state of the parameter.</param>
        /// <returns>
        /// <c>true</c> if the message was successfully sent (but not acknowledged), and <c>false</c> otherwise. 
        /// </returns>
        /// <seealso cref="SerialDeviceParameter.IoState"/>
        /// <seealso cref="SerialDeviceParameter.RequestSetIoState"/>
        bool SendSetMessage(string parameterName, string value);

        #endregion
    }

    #endregion
}
