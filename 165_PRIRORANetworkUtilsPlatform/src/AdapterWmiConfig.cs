/*
 * Reads and changes one physical network adapter through WMI, finding it by its GUID. Each public
 * call runs a fresh query against either the hardware class (physical adapters only) or the
 * configuration class, takes the first row, and disposes the query afterwards. With no GUID or no
 * matching row the query is null and the call returns its default. Reads go through
 * AdapterWmiUtils and log and rethrow failures, while changes invoke WMI methods and succeed only
 * on a returnValue of 0. Restart disables and re-enables the adapter on a pool thread, one restart
 * at a time.
 */
namespace PRIRORA.NetworkUtils.Platform
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Management;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using global::PRIRORA.Severity;
	using Microsoft.Win32;
	using UtilsLib;
	using UtilsLib.Platform;

	public class AdapterWmiConfig
	{
		/// <summary>
		/// Both queries end at the key comparison; CreateAndRunQuery appends the escaped GUID in
		/// double quotes.
		/// </summary>
		private const string HardwareInfoQueryStr = "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=\"True\" AND GUID=";
		private const string ConfigInfoQueryStr = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID=";

		private readonly SeverityTraceSource m_trace;
		private readonly string m_id;
		private readonly string m_guidStr;
		/// <summary>
		/// Only ever taken with TryEnter, so a restart requested while one is running is logged and
		/// dropped rather than queued.
		/// </summary>
		private readonly object m_adapterRestartLock = new object();

		public AdapterWmiConfig(string adapterUniqueIdentifier, string adapterGuidStr, SeverityTraceSource trace)
		{
			m_id = adapterUniqueIdentifier;
			m_trace = trace;
			m_guidStr = adapterGuidStr;
		}

		/// <summary>
		/// True from the start to the end of the disable/enable pair in RestartAction, and reset to
		/// false even if that pair throws.
		/// </summary>
		public bool IsRestarting { get; private set; }

		public IpSettings GetIpSettings()
		{
			var ret = new IpSettings("0.0.0.0");
			try
			{
				using (var q = GetAdapterConfigQuery())
				{
					if (q != null)
						ret = AdapterWmiUtils.GetIpSettings(GetFirstManagementObject(q));
				}
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "GetIpSettings failed for {0} with ex {1}", m_id, ex);
				throw;
			}

			return ret;
		}

		public HwSettings GetHwSettings()
		{
			// The default holds sentinels such as ConfigManagerErrorCode.Unset and
			// ConnStatus.OtherUnknown, which is what callers get when no row matches.
			var ret = new HwSettings();
			try
			{
				using (var q = GetAdapterHwInfoQuery())
				{
					if (q != null)
						ret = AdapterWmiUtils.GetHwSettings(GetFirstManagementObject(q));
				}
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "GetHwSettings failed for {0} with ex {1}", m_id, ex);
				throw;
			}

			return ret;
		}

		public HwSettings GetHwSettings(ManagementObject ob)
		{
			try
			{
				return AdapterWmiUtils.GetHwSettings(ob);
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "GetHwSettings failed for {0} with ex {1}", m_id, ex);
				throw;
			}
		}

		/// <summary>
		///   Sets the adapter enabled or disabled.
		/// </summary>
		/// <param name="enabled">If true, then enable the adapter, otherwise disable it.</param>
		/// <returns>true, if the operation was successful.</returns>
		public bool SetAdapterEnabled(bool enabled)
		{
			using (var q = GetAdapterHwInfoQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					// A missing NetEnabled value returns false without acting. Asking for the
					// current state logs a warning and also returns false, so during Restart,
					// disabling an already disabled adapter still lets the enable step run.
					if (ob.GetPropertyValue("NetEnabled") != null)
					{
						var connected = (bool)ob.GetPropertyValue("NetEnabled");
						if (enabled != connected)
						{
							var methodName = enabled ? "Enable" : "Disable";
							// Invoked with no parameters; only a returnValue of 0 counts as
							// success.
							var resVal = (uint)ob.InvokeMethod(methodName, null, null)["returnValue"];
							if (resVal == 0)
								return true;
							m_trace.TraceEvent(TraceEventType.Error, 0, "SetAdapterEnabled failed for {0} with code {1}", m_id, resVal);
						}
						else
						{
							m_trace.TraceEvent(TraceEventType.Warning, 0, "SetAdapterEnabled adapter {0} is already in state {1}", m_id, enabled);
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		///   Sets the adapter fixed IP mode.
		/// </summary>
		/// <param name="ipAddress">e.g. 192.168.0.1</param>
		/// <param name="netMask">e.g. 255.255.255.255</param>
		/// <returns>true, if the operation was successful.</returns>
		public bool SetFixedMode(string ipAddress = null, string netMask = null)
		{
			var ipAddrs = string.IsNullOrWhiteSpace(ipAddress) ? new[] { "192.168.1.253" } : new[] { ipAddress };
			var nmAddrs = string.IsNullOrWhiteSpace(netMask) ? new[] { "255.255.255.0" } : new[] { netMask };
			return CallEnableStatic(ipAddrs, nmAddrs);
		}

		/// <summary>
		///   Sets the adapter to DHCP mode.
		/// </summary>
		/// <returns>true, if the operation was successful.</returns>
		public bool SetDhcpMode()
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					// Only EnableDHCP's returnValue decides the result; the following DNS call
					// passes no arguments and its outcome is not checked.
					var resVal = (uint)ob.InvokeMethod("EnableDHCP", null, null)["returnValue"];
					if (resVal == 0)
					{
						// Clear manual DNS settings automatically by setting them to null
						ob.InvokeMethod("SetDNSServerSearchOrder", null);
						return true;
					}

					m_trace.TraceEvent(TraceEventType.Error, 0, "SetDhcpMode EnableDHCP failed for {0} with code {1}", m_id, resVal);
				}
			}

			return false;
		}

		/// <summary>
		///   Sets the gateway.
		/// </summary>
		/// <param name="gatewayAddr">e.g. 192.168.1.1</param>
		/// <returns>true, if the operation was successful.</returns>
		public bool SetFixedGateway(string gatewayAddr)
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					using (var methodParams = ob.GetMethodParameters("SetGateways"))
					{
						// One gateway with one cost metric; the two arrays pair up by index, so
						// adding gateways needs a metric for each.
						methodParams["DefaultIPGateway"] = new[] { gatewayAddr };
						var gatewayCosts = new[] { 1 };
						methodParams["GatewayCostMetric"] = gatewayCosts;

						var resVal = (uint)ob.InvokeMethod("SetGateways", methodParams, null)["returnValue"];
						if (resVal == 0)
							return true;

						m_trace.TraceEvent(TraceEventType.Error, 0, "SetFixedGateway failed for {0} with code {1}", m_id, resVal);
					}
				}
			}

			return false;
		}

		/// <summary>
		///   Sets the adapter to fixed DNS mode.
		/// </summary>
		/// <param name="dnsAddrs">array of ipv4 addresses that gets assigned to the adapter as DNS addresses.</param>
		/// <returns>true, if the DNS value are assigned.</returns>
		public bool SetFixedDns(string[] dnsAddrs)
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);

					using (var methodParams = ob.GetMethodParameters("SetDNSServerSearchOrder"))
					{
						// Array order is passed through unchanged as the search order.
						methodParams["DNSServerSearchOrder"] = dnsAddrs;

						var resVal = (uint)ob.InvokeMethod("SetDNSServerSearchOrder", methodParams, null)["returnValue"];
						if (resVal == 0)
							return true;

						m_trace.TraceEvent(TraceEventType.Error, 0, "SetFixedDns failed for {0} with code {1}", m_id, resVal);
					}
				}
			}

			return false;
		}

		public ConfigManagerErrorCode GetConfigManagerErrorCode()
		{
			// InvalidOrError is returned when there is no GUID or no matching hardware row.
			var ret = ConfigManagerErrorCode.InvalidOrError;
			try
			{
				using (var q = GetAdapterHwInfoQuery())
				{
					if (q != null)
						ret = AdapterWmiUtils.GetConfigManagerErrorCode(GetFirstManagementObject(q));
				}
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "GetConfigManagerErrorCode failed for {0} with ex {1}", m_id, ex);
				throw;
			}

			return ret;
		}

		public ushort GetNetConnectionStatus()
		{
			// No WMI row stands behind ushort.MaxValue; GetConnStatus maps it, like every code
			// above 12, to ConnStatus.OtherUnknown.
			const ushort k_invalidStatusCode = ushort.MaxValue;
			using (var q = GetAdapterHwInfoQuery())
			{
				if (q != null)
					return AdapterWmiUtils.GetNetConnectionStatus(GetFirstManagementObject(q));
			}

			return k_invalidStatusCode;
		}

		/// <summary>
		///   Debug method to send hardware WMI data to the console.
		/// </summary>
		public void WriteWmiHarwareInfoToConsole()
		{
			using (var q = GetAdapterHwInfoQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					// Every newline in the MOF text becomes \n\r before printing, the same line
					// ending HwSettings.ToString uses.
					Console.WriteLine((ob?.GetText(TextFormat.Mof) ?? "Win32_NetworkAdapter WMI info not available.").Replace("\n", "\n\r"));
				}
			}
		}

		/// <summary>
		///   Debug method to send configuration WMI data to the console.
		/// </summary>
		public void WriteWmiConfigInfoToConsole()
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					Console.WriteLine((ob?.GetText(TextFormat.Mof) ?? "Win32_NetworkAdapterConfiguration WMI info not available.").Replace("\n", "\n\r"));
				}
			}
		}

		public string GetFirstValidGatewayAddress()
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
					return AdapterWmiUtils.GetFirstValidGateWay(GetFirstManagementObject(q));
			}

			// Empty string, not null, when there is no GUID or no matching row.
			return "";
		}

		/// <summary>
		///   Gets a copy of the hardware ManagementObject for this adapter.
		///   The caller is responsible for calling Dispose on this object.
		/// </summary>
		/// <returns>a clone of the hardware ManagementObject for this adapter.</returns>
		public ManagementObject GetHardwareManagementObjectClone()
		{
			using (var query = GetAdapterHwInfoQuery())
			{
				if (query != null)
				{
					var objRaw = GetFirstManagementObject(query);
					if (objRaw != null)
					{
						// The clone stays usable after the using block disposes the query; the
						// caller owns and disposes it.
						return objRaw.Clone() as ManagementObject;
					}
				}
			}

			return null;
		}

		/// <summary>
		///   Gets a copy of the config ManagementObject for this adapter.
		///   The caller is responsible for calling Dispose on this object.
		/// </summary>
		/// <returns>a clone of the config ManagementObject for this adapter.</returns>
		public ManagementObject GetConfigManagementObjectClone()
		{
			using (var query = GetAdapterConfigQuery())
			{
				if (query != null)
				{
					var objRaw = GetFirstManagementObject(query);
					if (objRaw != null)
					{
						return objRaw.Clone() as ManagementObject;
					}
				}
			}

			return null;
		}

		public void Restart()
		{
			// Returns immediately; failures are only logged, and IsRestarting shows progress.
			Task.Run(() => RestartAction());
		}

		private void RestartAction()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Adapter Restart Thread for " + m_id);
				if (Monitor.TryEnter(m_adapterRestartLock))
				{
					try
					{
						IsRestarting = true;
						// Disable runs before enable. The inner catch keeps a failure in either
						// step from escaping, so IsRestarting is reset and the lock is released.
						SetAdapterEnabled(false);
						SetAdapterEnabled(true);
					}
					catch (Exception ex)
					{
						m_trace.TraceEvent(TraceEventType.Error, 0, "AsyncRestartAction for {0} threw {1}", m_id, ex);
					}
					finally
					{
						IsRestarting = false;
					}

					Monitor.Exit(m_adapterRestartLock);
				}
				else
				{
					m_trace.TraceEvent(TraceEventType.Error, 0, "AsyncRestartAction adapter {0} is already restarting", m_id);
				}
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "RestartAction: Exception: {0}", ex);
				// Rethrows only when the process is set to terminate on unhandled exceptions;
				// otherwise the failure ends with the log entry.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Writes static addresses straight into the adapter's TCP/IP interface key and switches
		/// DHCP off; the two arrays are stored as multi-strings paired by index. A missing key
		/// makes OpenSubKey return null, and the resulting exception is only logged, as is any
		/// access failure.
		/// </summary>
		private void SetFixedModeRegistryAddresses(string[] ipAddrs, string[] netMasks)
		{
			try
			{
				using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\" + m_guidStr, true))
				{
					key.SetValue(@"EnableDHCP", 0);
					key.SetValue(@"IPAddress", ipAddrs, RegistryValueKind.MultiString);
					key.SetValue(@"SubnetMask", netMasks, RegistryValueKind.MultiString);
				}
			}
			catch (Exception ex)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "SetFixedModeRegistryAddresses failed for {0} with exn {1}", m_id, ex);
			}
		}

		private bool CallEnableStatic(string[] ipAddrs, string[] netMasks)
		{
			using (var q = GetAdapterConfigQuery())
			{
				if (q != null)
				{
					var ob = GetFirstManagementObject(q);
					using (var methodParams = ob.GetMethodParameters("EnableStatic"))
					{
						// Masks and addresses pair up by index, so both arrays need the same
						// length.
						methodParams["SubnetMask"] = netMasks;
						methodParams["IPAddress"] = ipAddrs;

						var resVal = (uint)ob.InvokeMethod("EnableStatic", methodParams, null)["returnValue"];
						if (resVal == 0)
							return true;

						m_trace.TraceEvent(TraceEventType.Error, 0, "CallEnableStatic failed for {0} with code {1}", m_id, resVal);
						return false;
					}
				}
			}

			return false;
		}

		private WmiQuery GetAdapterConfigQuery()
		{
			return CreateAndRunQuery(ConfigInfoQueryStr);
		}

		private WmiQuery GetAdapterHwInfoQuery()
		{
			return CreateAndRunQuery(HardwareInfoQueryStr);
		}

		private WmiQuery CreateAndRunQuery(string queryStr)
		{
			// Without a GUID there is nothing to filter on, so no query runs and callers fall back
			// to their defaults.
			if (string.IsNullOrWhiteSpace(m_guidStr))
			{
				m_trace.TraceEvent(TraceEventType.Warning, 0, "CreateAndRunQuery: the adapter {0} has no GUID to identify it when running query {1}", m_id, queryStr);
				return null;
			}

			// Backslashes are doubled before quotes are escaped. For example, a"b becomes a\"b;
			// escaping quotes first would double the added backslash into a\\"b and end the string
			// early.
			var escapedGuid = m_guidStr.Replace("\\", "\\\\").Replace("\"", "\\\"");
			var q = new WmiQuery(queryStr + $"\"{escapedGuid}\"", m_trace);
			q.Run();
			// An empty result is disposed here and reported as null; a returned query belongs to
			// the caller, which disposes it with using.
			if (q.NumResults != 0)
				return q;
			m_trace.TraceEvent(TraceEventType.Warning, 0, "CreateAndRunQuery: cannot find any WMI data for {0} with query {1}", m_id, queryStr);
			q.Dispose();
			return null;
		}

		private ManagementObject GetFirstManagementObject(WmiQuery q)
		{
			// First throws on an empty sequence; callers only pass queries returned by
			// CreateAndRunQuery, which have at least one row.
			return q.Objects.Cast<ManagementObject>().First();
		}
	}
}
