/*
 * Runs two corrective checks on the OCP primary adapter. One moves it to the bottom of the OS
 * adapter binding order when it is not already last. The other re-applies fixed addressing with a
 * set IP address and mask when the current IP settings differ in any field.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.NetworkUtils.Platform
{
	public class OcpAdapterUtils
	{
		private readonly PRIRORA.Severity.SeverityTraceSource m_trace;

		public OcpAdapterUtils(PRIRORA.Severity.SeverityTraceSource trace)
		{
			m_trace = trace;
		}

		/// <summary>
		/// Does nothing for a null or undetected config or when no binding entry has the adapter's
		/// GUID; any exception is logged rather than thrown.
		/// </summary>
		public void CheckLiveOcpPrimaryAdapterBindingOrder(AdapterConfig ac)
		{
			try
			{
				var bindingsInfo = AdapterBindingOrder.GetAdaptersBindingInfo();
				var adapterCount = bindingsInfo.Count;

				if (ac != null && ac.HardwareDetected)
				{
					var currentInfo = bindingsInfo.FirstOrDefault(b => b.GuidStr.Equals(ac.GuidStr));

					if (currentInfo != null)
					{
						// The adapter counts as lowest when its BindingOrder equals the entry
						// count minus one, e.g. 3 with four entries.
						if (currentInfo.BindingOrder != adapterCount - 1)
						{
							m_trace.TraceEvent(TraceEventType.Warning,
								0,
								"CheckLiveOcpPrimaryAdapterBindingOrder: Moving Live OCP primary adapter to lowest in OS binding order");

							AdapterBindingOrder.MoveAdapterBindingToBottom(ac.ConnectionName);
						}
						else
						{
							m_trace.TraceEvent(TraceEventType.Information,
								0,
								"CheckLiveOcpPrimaryAdapterBindingOrder:  Live OCP primary adapter binding order is correct. No actions needed");
						}
					}
				}
			}
			catch (Exception e)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "CheckLiveOcpPrimaryAdapterBindingOrder {0}", e);
			}
		}


		public void CheckLiveOcpPrimaryFixedMode(AdapterConfig ocpConfig)
		{
			// A null IP settings object is logged as a warning and the check stops without
			// changing anything.
			var ocpPrimaryCfg = ocpConfig.CurrentIpSettings;

			if (ocpPrimaryCfg == null)
			{
				m_trace.TraceEvent(TraceEventType.Warning, 0, "CheckLiveOcpPrimaryFixedMode: current configuration for OCP primary adapter is null");
				return;
			}

			// Any single mismatch triggers the reset: a different IP or mask, DHCP on, or a
			// gateway other than 0.0.0.0. A null field also counts as a mismatch.
			if (!Equals(ocpPrimaryCfg.IpAddr, "198.51.100.0") ||
				!Equals(ocpPrimaryCfg.NetMask, "255.255.0.0") ||
				ocpPrimaryCfg.DhcpMode ||
				!Equals(ocpPrimaryCfg.Gateway, "0.0.0.0"))
			{
				m_trace.TraceEvent(TraceEventType.Information, 0, 
					"CheckLiveOcpPrimaryFixedMode: SetFixedMode invoked for {0}({1}) as Live OCP adapter (IP: {2}, Subnet Mask: {3})",
					ocpConfig.ConnectionName,
					ocpConfig.UniqueIdentifier,
					"198.51.100.0",
					"255.255.0.0");

				ocpConfig.SetFixedMode("198.51.100.0", "255.255.0.0", true);
			}
			else
			{
				m_trace.TraceEvent(TraceEventType.Information, 0, 
					"CheckLiveOcpPrimaryFixedMode: adapter {0}({1}) as Live OCP adapter, is already is Fixed mode, no actions needed.", 
					ocpConfig.ConnectionName, 
					ocpConfig.UniqueIdentifier);
			}
		}
	}
}
