namespace SolteRen.ConMon {
    using System;
    using System.Text;
    using msclr.interop;

    /// <summary>
    /// A client subscription represents the subscription of a local client device to a resource on a
    /// network.
    /// </summary>
    public class ClientSubscription : IDisposable {
        private ChannelType m_channelType;
        private String m_deviceName;
        private marshal_context m_marshalContext;
        //unsafe with conmon_client_subscription_get_device_name()
        private unsafe sbyte* m_deviceNameChars;
        private Boolean m_isValid;
        private InstanceId m_instanceId;
        private MultiNetworkEndpoint m_addresses;
        private RxStatus m_rxStatus;

        /// <summary>
        /// Every field is reset to its empty value first, so a null handle or a failed lookup still
        /// leaves a complete, invalid object.
        /// </summary>
        internal unsafe ClientSubscription(IntPtr dapiClientSubscriptionResourceId) {
            this.m_channelType = ChannelType.None;
            this.m_deviceName = null;
            this.m_marshalContext = null;
            this.m_deviceNameChars = null;
            this.m_isValid = false;
            this.m_instanceId = null;
            this.m_addresses = null;
            this.m_rxStatus = RxStatus.None;

            conmon_client_subscription* handle =
                (conmon_client_subscription*)dapiClientSubscriptionResourceId.ToPointer();
            // A null handle yields a subscription with ChannelType.None and no device name;
            // IsValid stays false.
            if (handle == null) {
                GC.KeepAlive(this);
                return;
            }

            this.m_channelType =
                (ChannelType)Module1.conmon_client_subscription_get_channel_type(handle);
            // The native name pointer is kept alongside the managed copy so that
            // FinalizeUnmanagedThings can clear both together.
            sbyte* deviceNameChars = Module1.conmon_client_subscription_get_device_name(handle);
            this.m_deviceNameChars = deviceNameChars;
            this.m_deviceName = (deviceNameChars == null) ? null : new String(deviceNameChars);
            // Only a subscription with both a channel type and a device name is treated as
            // resolvable, so Validate is skipped otherwise and IsValid stays false.
            if (this.m_channelType != ChannelType.None && this.m_deviceName != null) {
                this.Validate(dapiClientSubscriptionResourceId);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The client's subscription to the given channel type of the named device; the name is
        /// kept in native form for as long as this object lives.
        /// </summary>
        internal unsafe ClientSubscription(IntPtr dapiClientResourceId, ChannelType channelType, String deviceName) {
            this.m_channelType = channelType;
            this.m_deviceName = deviceName;
            this.m_marshalContext = new marshal_context();
            this.m_deviceNameChars = this.m_marshalContext.marshal_as(deviceName);
            this.m_isValid = false;
            this.m_instanceId = null;
            this.m_addresses = null;
            this.m_rxStatus = RxStatus.None;

            conmon_client_subscription* handle = Module1.conmon_client_get_subscription(
                (conmon_client*)dapiClientResourceId.ToPointer(), (ushort)channelType, this.m_deviceNameChars);
            this.Validate(new IntPtr(handle));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Invalidate runs first so the object is already unusable before the marshalling context
        /// and its string are released.
        /// </summary>
        private unsafe void FinalizeUnmanagedThings()
        {
            this.Invalidate();
            // Release delayed marshalling of the device name string
            marshal_context marshalContext = this.m_marshalContext;
            // The null check makes a second Dispose a no-op.
            if (marshalContext != null) {
                // The pointer is cleared before the context that owns it is disposed, so it never
                // refers to freed memory.
                this.m_deviceNameChars = null;
                marshalContext.Dispose();
                this.m_marshalContext = null;
            }
        }

        /// <summary>
        /// Refreshes the resolution data from a native handle; a null handle clears it instead,
        /// matching Invalidate.
        /// </summary>
        internal unsafe void Validate(IntPtr dapiClientSubscriptionResourceId) {
            conmon_client_subscription* handle =
                (conmon_client_subscription*)dapiClientSubscriptionResourceId.ToPointer();
            if (handle == null) {
                this.Invalidate();
                GC.KeepAlive(this);
                return;
            }
            // Set before the fields are read, so IsValid is true even when the instance id or
            // addresses come back null.
            this.m_isValid = true;

            // unsafe with conmon_client_subscription_get_instance_id()
            dante_instance_id* idValue =
                Module1.conmon_client_subscription_get_instance_id(handle);
            // The instance id is copied by value out of native memory, so it stays readable after
            // the native record changes.
            this.m_instanceId = (idValue == null) ? null : new InstanceId(*idValue);

            conmon_endpoint_addresses_t* addrs =
                Module1.conmon_client_subscription_get_addresses(handle);
            this.m_addresses =
                (addrs == null) ? null : new MultiNetworkEndpoint(addrs);

            // Rx status is read last; a null instance id or null addresses do not stop it being
            // updated.
            this.m_rxStatus =
                (RxStatus) Module1.conmon_client_subscription_get_rxstatus(handle);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The instance id defines how a device can be uniquely identified beyond its device name.
        /// Instance id values do not typically have a relationship to the value of a device name.
        /// </summary>
        public InstanceId InstanceId {
            get { return this.m_instanceId; }
        }

        /// <summary>
        /// Gets the channel type this client subscription is for
        /// </summary>
        public ChannelType Channel {
            get { return this.m_channelType; }
        }

        /// <summary>
        /// Gets the name of the remote device this clietn subscription is for
        /// </summary>
        public String DeviceName {
            get { return this.m_deviceName; }
        }

        /// <summary>
        /// The network addresses that this client subscriptions have been resolved to, if any.
        /// </summary>
        public MultiNetworkEndpoint Addresses {
            get { return this.m_addresses; }
        }

        /// <summary>
        /// Gets receive link status for this subscription
        /// </summary>
        public RxStatus RxStatus {
            get { return this.m_rxStatus; }
        }

        /// <summary>
        /// Formats values of this ClientSubscription for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this ClientSubscription.</returns>
        public override String ToString() {
            StringBuilder debugStringBuilder = new StringBuilder();
            RxStatus rxSts = this.m_rxStatus;
            ChannelType chType = this.m_channelType;
            String devName = this.m_deviceName;
            String delimL = "[", delimR = "]";

            debugStringBuilder.Append("Client subscription ")
                .Append(delimL).Append(devName).Append(delimR)
                .Append(delimL).Append(NamedChannelType.GetName(chType)).Append(delimR)
                .Append("[").Append(rxSts).Append(delimR);
            return debugStringBuilder.ToString();
        }

        /// <summary>
        /// Checks if this client subscription is "logically" identical to follwing referenced properties.
        /// </summary>
        /// <param name="channel">The channel type.</param>
        /// <param name="deviceName">The Name of the Audio over IP transmitter Device.</param>
        /// <returns><c>true</c> if channel and device name are matching otherwise, <c>false</c>.</returns>
        public Boolean Matches(ChannelType channel, String deviceName) {
            // Only a null device name is rejected; an empty name is compared like any other
            // string.
            if (deviceName == null)
                throw new ArgumentNullException("deviceName");

            // String equality here is ordinal and case-sensitive, so names differing only in case
            // do not match.
            return (channel == this.m_channelType)
                && (deviceName == this.m_deviceName);
        }

        /// <summary>
        /// Checks if this client subscription is "logically" identical to the other client subscription.
        /// </summary>
        /// <param name="other">Other/second client subscription object.</param>
        /// <returns><c>true</c> if both are matching otherwise, <c>false</c>.</returns>
        public Boolean Matches(ClientSubscription other) {
            // A subscription whose own device name is null matches nothing.
            if (other == null)
                throw new ArgumentNullException("other");

            String devName = other.m_deviceName;
            ChannelType chType = other.m_channelType;
            if (devName == null)
                return false;
            return this.Matches(chType, devName);
        }

        /// <summary>
        /// Checks whether this ClientSubscription contains coherent information.
        /// </summary>
        public Boolean IsValid {
            get { return this.m_isValid; }
        }

        /// <summary>
        /// Clears all of the client subscription information; forces recival from
        /// an retrieval operation.
        /// </summary>
        public void Invalidate() {
            // Channel type and device name are kept, so Matches still works after invalidation and
            // Validate can refresh the data.
            this.m_isValid = false;
            this.m_instanceId = null;
            this.m_addresses = null;
            this.m_rxStatus = RxStatus.None;
        }

        /// <summary>
        /// Releases the unmanaged resources used by this ClientSubscription object
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="releasingDelayedMarshalling">
        /// Whether we are releasing deterministically.
        /// Specify \c false to release only unmanaged resources and be called from a finalizer,</param>
        protected virtual void Dispose(Boolean releasingDelayedMarshalling) {
            // No static references, if there were, this method could be static!
            // Hence, delayed marshalling is not required.
            if (releasingDelayedMarshalling) {
                // With false nothing is released, because the marshalling context is a managed
                // object the finalizer must not touch.
                this.FinalizeUnmanagedThings();
            } else {
                // Finalized by CLR garbage-collection.
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by this Request object and releases its managed resources.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            // Suppressing finalization is safe because Dispose(true) has already released the
            // native string.
            GC.SuppressFinalize(this);
        }
    }
}
