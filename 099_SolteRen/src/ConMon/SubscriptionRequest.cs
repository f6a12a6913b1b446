namespace SolteRen.ConMon {
    using System;
    using System.Text;
    using msclr.interop;

    /// <summary>
    /// A request to control a subscription, which can subscribe to or unsubscribe from an
    /// audio channel on a Dante network device.
    /// </summary>
    public class SubscriptionRequest : RequestWithCallback<SubscriptionRequest>, IDisposable {
        private ChannelType m_channel;
        private String m_deviceName;
        /// <summary>
        /// The marshalling context owns the memory behind m_deviceNameChars; the pointer is valid
        /// only while the context exists.
        /// </summary>
        private marshal_context m_marshalContext;
        private unsafe sbyte* m_deviceNameChars;

        /// <summary>
        /// A request about the given channel type of the named device; the name is kept in native
        /// form until the request is disposed.
        /// </summary>
        public unsafe SubscriptionRequest(ChannelType channel, String deviceName) {
            this.m_channel = channel;
            this.m_deviceName = deviceName;
            this.m_marshalContext = new marshal_context();
            this.m_deviceNameChars = this.m_marshalContext.marshal_as(deviceName);
        }

        /// <summary>
        /// Does nothing if no context was created, so disposing more than once is harmless.
        /// </summary>
        private unsafe void FinalizeUnmanagedThings() {
            // Release delayed marshalling of the device name string
            marshal_context marshalContext = this.m_marshalContext;
            if (marshalContext != null) {
                // The pointer is nulled before the context is disposed so DeviceNameChars never
                // returns freed memory.
                this.m_deviceNameChars = null;
                marshalContext.Dispose();
                this.m_marshalContext = null;
            }
        }

        /// <summary>
        /// Gets the channel subscription request coordinate of a destination Sink channel type
        /// </summary>
        public ChannelType Channel {
            get { return this.m_channel; }
        }

        /// <summary>
        /// Gets the device name coordinate of a source Audio over IP Transmitter
        /// </summary>
        public String DeviceName {
            get { return this.m_deviceName; }
        }

        /// <summary>
        /// Gets the native pointer of the Dante API device name coordinate of a source Audio over 
        /// IP Transmitter
        /// </summary>
        public unsafe sbyte* DeviceNameChars {
            // The pointer is null after Dispose; native callers must finish using it before the
            // request is disposed.
            get { return this.m_deviceNameChars; }
        }

        /// <summary>
        /// Formats values of this SubscriptionRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this SubscriptionRequest.</returns>
        public override String ToString() {
            // The base text comes first, followed by "[device][channel]".
            StringBuilder debugStringBuilder = new StringBuilder(base.ToString());
            ChannelType chType = this.m_channel;
            String devName = this.m_deviceName;
            String delimL = "[", delimR = "]";

            debugStringBuilder.Append(delimL).Append(devName).Append(delimR)
                .Append(delimL).Append(chType).Append(delimR);
            return debugStringBuilder.ToString();
        }

        /// <summary>
        /// Releases the unmanaged resources used by this SubscriptionRequest object
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="releasingDelayedMarshalling">
        /// Whether we are releasing deterministically.
        /// Specify \c false to release only unmanaged resources and be called from a finalizer,</param>
        protected virtual void Dispose(Boolean releasingDelayedMarshalling) {
            // No static references, if there were, this method could be static!
            // Hence, delayed marshalling is not required.
            if (releasingDelayedMarshalling) {
                this.FinalizeUnmanagedThings();
            } else {
                // Finalized by CLR garbage-collection.
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by this SubscriptionRequest object and
        /// releases its managed resources.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
