using System.Text;

namespace SolteRen.Routing
{
    /// <summary>
    /// Xmit/recv dante subscriptions
    /// </summary>
    public class Subscription
    {
        /// <summary>
        /// A subscription to the named channel of the named device; the names are kept in native
        /// form for as long as this object lives.
        /// </summary>
        public unsafe Subscription(string deviceName, string channelName)
        {
            m_deviceName = deviceName;
            m_channelName = channelName;
            m_marshalContext = new msclr.interop.marshal_context();
            m_deviceNameChars = m_marshalContext.marshal_as(deviceName);
            m_channelNameChars = m_marshalContext.marshal_as(channelName);
        }

        /// <summary>
        /// used internally by PInvoke to make a native dapi_batch_subscription_t
        /// </summary>
        public unsafe sbyte* DeviceNameChars
        {
            get
            {
                return m_deviceNameChars;
            }
        }

        /// <summary>
        /// used internally by PInvoke to make a native dapi_batch_subscription_t 
        /// </summary>
        public unsafe sbyte* ChannelNameChars
        {
            get
            {
                return m_channelNameChars;
            }
        }

        /// <summary>
        /// friendly device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }

        /// <summary>
        /// friendly channel name
        /// </summary>
        public string ChannelName
        {
            get
            {
                return m_channelName;
            }
        }

        /// <summary>
        /// convenience method to have a string representation of this object
        /// almost identical to Dante Controller XML document format
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            var undef = "none";
            var deviceFriendlyName = (m_deviceName != null) ? m_deviceName : undef;
            var channelFriendlyName = (m_channelName != null) ? m_channelName : undef;

            // will append something like : Mic05@Cortex1Ch40
            sb = sb.Append(channelFriendlyName).Append("@").Append(deviceFriendlyName);

            return sb.ToString();
        }

        private string m_deviceName = null;
        /// <summary>
        /// The name pointers depend on this context staying alive; once it is released, the
        /// pointers must not be read.
        /// </summary>
        private msclr.interop.marshal_context m_marshalContext = null;
        unsafe private sbyte* m_deviceNameChars;

        private string m_channelName = null;
        unsafe private sbyte* m_channelNameChars;
        
    }

}
