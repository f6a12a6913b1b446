/*
 * Pairs a device name and a channel name for a subscription, keeping both as managed strings and
 * as marshalled char pointers for native calls. The constructor marshals both into one
 * marshal_context, so the two pointers share its lifetime. Dispose releases the context and nulls
 * both pointers, after which only the managed names remain usable. ToString formats the pair as
 * channel@device.
 */
using System;
using System.Text;


namespace SolteRen
{
    namespace Routing
    {
        //-------------------------------------------------------------------------------------------
        // General declarations
        //-------------------------------------------------------------------------------------------

        /// <summary>Represents a subscription</summary>
        public partial class DanteSubscription : IDisposable
        {
            /// <summary>
            /// Null after release. ReleaseMarshalContext checks it, so repeated Dispose calls do
            /// nothing more.
            /// </summary>
            private msclr.interop.marshal_context m_marshalContext;
            private String m_deviceName;
            private unsafe sbyte* m_deviceNameChars;
            private String m_channelName;
            private unsafe sbyte* m_channelNameChars;

            public unsafe DanteSubscription(String deviceName, String channelName)
            {
                m_deviceName = deviceName;
                m_channelName = channelName;
                m_marshalContext = new msclr.interop.marshal_context();
                m_deviceNameChars = m_marshalContext.marshal_as(deviceName);
                m_channelNameChars = m_marshalContext.marshal_as(channelName);
            }

            private unsafe void ReleaseMarshalContext()
            {
                msclr.interop.marshal_context t = m_marshalContext;
                if (t != null)
                {
                    // Both pointers point into the context's memory, so they are cleared before it
                    // is disposed.
                    m_deviceNameChars = null;
                    m_channelNameChars = null;
                    t.Dispose();
                    m_marshalContext = null;
                }
            }

            public String DeviceName
            {
                get { return m_deviceName; }
            }

            public unsafe sbyte* DeviceNameChars
            {
                get { return m_deviceNameChars; }
            }

            public String ChannelName
            {
                get { return m_channelName; }
            }

            public unsafe sbyte* ChannelNameChars
            {
                get { return m_channelNameChars; }
            }

            public override string ToString()
            {
                StringBuilder r = new StringBuilder();

                // A null name prints as none; for example, channel "Ch1" with a null device gives
                // Ch1@none.
                string dn;
                if (m_deviceName != null)
                    dn = m_deviceName;
                else
                    dn = "none";

                string cn;
                if (m_channelName != null)
                    cn = m_channelName;
                else
                    cn = "none";

                return r.Append(cn).Append("@").Append(dn).ToString();
            }

            /// <summary>
            /// Only the disposing path releases the context, and this class declares no finalizer.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    ReleaseMarshalContext();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// One shared instance with both names null, so ToString gives none@none. Every user of
            /// Blank shares it, so disposing it clears the pointers for all of them.
            /// </summary>
            public static DanteSubscription Blank = new DanteSubscription(null, null);
        };

        //-------------------------------------------------------------------------------------------
    }
}
