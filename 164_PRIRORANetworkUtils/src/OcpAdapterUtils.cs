using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils
{
    public class OcpAdapterUtils
    {
        private readonly SeverityTraceSource m_trace;

        public OcpAdapterUtils(SeverityTraceSource trace)
        {
            m_trace = trace;
        }

        /// <summary>
        /// Checks the bindings of the adapters and moves them to the lowest level.
        /// This should be done before retrieving the adapter information from the OS, or they will look like they
        /// are in the wrong order.  We also only do it if the adapters are actually detected.
        /// </summary>
        public void CheckOcpAdaptersBindingOrder(AdapterConfig pri, AdapterConfig sec)
        {
            // Any failure is logged and the binding order is left as it is.
            try
            {
                var bindingInfos = AdapterBindingOrder.GetAdaptersBindingInfo();
                // The adapters are expected last: secondary at index count-2 and primary at
                // count-1, so with 6 bindings at indexes 4 and 5.
                int numBindings = bindingInfos.Count;

                // check the secondary adapter binding order
                if ((sec != null) && sec.HardwareDetected)
                {
                    // GuidStr is compared case-sensitively, so a GUID in a different case is
                    // treated as absent and not moved.
                    var bindInfo = bindingInfos.FirstOrDefault(b => b.GuidStr.Equals(sec.GuidStr));
                    if ((bindInfo != null) && (bindInfo.BindingOrder != (numBindings - 2)))
                    {
                        m_trace.TraceEvent(TraceEventType.Warning, 0, "Moving OCP secondary adapter to 2nd lowest in OS binding order");
                        AdapterBindingOrder.MoveAdapterBindingToBottom(sec.ConnectionName);
                        bindingInfos = AdapterBindingOrder.GetAdaptersBindingInfo();
                    }
                }

                // check the primary adapter binding order
                if ((pri != null) && pri.HardwareDetected)
                {
                    var bindInfo = bindingInfos.FirstOrDefault(b => b.GuidStr.Equals(pri.GuidStr));
                    if ((bindInfo != null) && (bindInfo.BindingOrder != (numBindings - 1)))
                    {
                        m_trace.TraceEvent(TraceEventType.Warning, 0, "Moving OCP primary adapter to lowest in OS binding order");
                        AdapterBindingOrder.MoveAdapterBindingToBottom(pri.ConnectionName);
                    }
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "CheckOcpAdaptersBindingOrder {0}", e);
            }
        }

        /// <summary>
        /// Set the AdapterConfig instance for the primary OCP adapter to use a fixed IP address so we can always find it.
        /// </summary>
        public void CheckOcpPrimaryFixedMode(AdapterConfig ocpConfig)
        {
            IpSettings settings = ocpConfig.CurrentIpSettings;
            // Any difference from the fixed address, mask, static mode or empty gateway rewrites
            // the settings, so calling this repeatedly only writes once.
            if (!Equals(settings.IpAddr, "198.51.100.0") || !Equals(settings.NetMask, "255.255.0.0") || settings.DhcpMode || !settings.Gateway.Equals("0.0.0.0"))
            {
                ocpConfig.SetFixedMode("198.51.100.0", "255.255.0.0");
            }
        }
    }
}
