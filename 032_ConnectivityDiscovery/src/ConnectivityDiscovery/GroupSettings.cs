/*
 * Reads and changes the IP settings of one Ethernet adapter, chosen by the MAC address that
 * Initialize loads into MainEthMacAddr. Getters read live values through
 * System.Net.NetworkInformation and fall back to fixed defaults. Setters find the matching WMI
 * Win32_NetworkAdapterConfiguration or Win32_NetworkAdapter object and call its methods.
 * Initialize must run first: until it does, MainEthMacAddr is null, so every getter returns its
 * default and no WMI adapter matches. Network change notifications are logged and passed on
 * through the public NetworkAddressChanged event. Errors are traced and not rethrown.
 */
using System;
using System.Management;
using PRIRORA.Severity;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using System.Net.Sockets;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Networking;

namespace PRIRORA.ConnectivityDiscoveryLib {
	public static class GroupSettings {
		/// <summary>
		/// Every catch block in the class writes to this one shared trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("NetworkSettings", true);

		/// <summary>
		/// Raised with a null sender by both OnNetworkAddressChanged and
		/// OnNetworkAvailabilityChanged, so subscribers cannot tell an address change from an
		/// availability change.
		/// </summary>
		public static event EventHandler<EventArgs> NetworkAddressChanged;

		/// <summary>
		/// Key that links both lookups to the same adapter. GetEthernetByMacAddr strips colons from
		/// it before comparing, but IsMainAdapter compares it directly, so it matches WMI objects
		/// only when stored without colons.
		/// </summary>
		public static string MainEthMacAddr {
			get;
			private set;
		}

		/// <summary>
		/// Set to true only when Initialize finds a non-blank MAC address; it stays false
		/// otherwise.
		/// </summary>
		public static bool ConfigEnabled {
			get;
			private set;
		}

		public static string IP {
			get {
				string result = "0.0.0.0";
				try {
					NetworkInterface networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
					if (networkInterface == null)
						return result;
					UnicastIPAddressInformationCollection unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses;
					UnicastIPAddressInformation address = unicastAddresses.FirstOrDefault(new Func<UnicastIPAddressInformation, bool>(GroupSettings.IsIPv4Address));
					if (address != null)
						result = address.Address.ToString();
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
				return result;
			}
			set {
				// A blank value is ignored rather than clearing the address.
				string text = value;
				if (string.IsNullOrWhiteSpace(text))
					return;
				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapterConfiguration()) {
						if (managementObject == null) {
							GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot set IP addr on this adaptor - WMI config object is not found.");
							return;
						} else {
							// EnableStatic needs the address and mask together, so the current
							// mask is read live from SubnetMask and sent again with the new
							// address.
							using (ManagementBaseObject methodParameters = managementObject.GetMethodParameters("EnableStatic")) {
								methodParameters["SubnetMask"] = new string[] {
									GroupSettings.SubnetMask
								};
								methodParameters["IPAddress"] = new string[] {
									text
								};
								managementObject.InvokeMethod("EnableStatic", methodParameters, null);
								return;
							}
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
			}
		}

		public static string Gateway {
			get {
				string result = "0.0.0.0";
				try {
					NetworkInterface networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
					if (networkInterface == null)
						return result;
					GatewayIPAddressInformationCollection gatewayAddresses = networkInterface.GetIPProperties().GatewayAddresses;
					GatewayIPAddressInformation gateway = gatewayAddresses.FirstOrDefault(new Func<GatewayIPAddressInformation, bool>(GroupSettings.IsIPv4Gateway));
					if (gateway != null)
						result = gateway.Address.ToString();
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
				return result;
			}
			set {
				string text = value;
				if (string.IsNullOrWhiteSpace(text))
					return;

				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapterConfiguration()) {

						if (managementObject == null) {
							GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot set Router addr on this adaptor - WMI config object is not found.");
							return;
						} else {

							using (ManagementBaseObject methodParameters = managementObject.GetMethodParameters("SetGateways")) {
								methodParameters["DefaultIPGateway"] = new string[] {
									text
								};
								// One metric per gateway, matched by position to the
								// DefaultIPGateway array; a single gateway gets cost 1.
								methodParameters["GatewayCostMetric"] = new int[] {
									1
								};

								managementObject.InvokeMethod("SetGateways", methodParameters, null);
							}
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
			}
		}

		public static string SubnetMask {
			// Uses the same IPv4 address the IP getter picks, so the mask read here belongs to the
			// address IP reports.
			get {
				string result = "0.0.0.0";
				try {
					NetworkInterface networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
					if (networkInterface == null)
						return result;
					UnicastIPAddressInformationCollection unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses;
					UnicastIPAddressInformation v = unicastAddresses.FirstOrDefault(new Func<UnicastIPAddressInformation, bool>(GroupSettings.IsIPv4MaskSource));
					if (v != null && v.IPv4Mask != null)
						result = v.IPv4Mask.ToString();
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
				return result;
			}
			set {
				string text = value;
				if (string.IsNullOrWhiteSpace(text))
					return;

				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapterConfiguration()) {
						if (managementObject == null) {
							GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot set Subnet mask on this adaptor - WMI config object is not found.");
							return;
						} else {
							using (ManagementBaseObject methodParameters = managementObject.GetMethodParameters("EnableStatic")) {
								methodParameters["SubnetMask"] = new string[] {
									text
								};
								methodParameters["IPAddress"] = new string[] {
									GroupSettings.IP
								};
								managementObject.InvokeMethod("EnableStatic", methodParameters, null);
							}
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
			}
		}

		public static string DNS {
			// Returns "none" unless DHCP is on and at least one IPv4 DNS server is listed.
			// Otherwise each address is followed by a space, so two servers give "a b " with a
			// trailing space. With DHCP off, "none" is returned whatever servers are set.
			get {
				NetworkInterface networkInterface;
				bool isDhcpEnabled;
				List<IPAddress> list;
				StringBuilder sb = new StringBuilder("none");

				try {
					networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
					if (networkInterface == null)
						return sb.ToString();
					isDhcpEnabled = networkInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
					if (isDhcpEnabled) {
						IPAddressCollection dnsAddresses = networkInterface.GetIPProperties().DnsAddresses;
						list = dnsAddresses.Where(new Func<IPAddress, bool>(GroupSettings.IsIPv4Dns)).ToList<IPAddress>();
						if (list.Any<IPAddress>()) {
							sb.Clear();
							list.ForEach(ip => sb.AppendFormat("{0} ", ip.ToString()));
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
				return sb.ToString();
			}
			set {
				string text = value;
				if (string.IsNullOrWhiteSpace(text))
					return;
				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapterConfiguration()) {
						if (managementObject == null) {
							GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot set DNS on this adaptor - WMI config object is not found.");
							return;
						} else {
							using (ManagementBaseObject methodParameters = managementObject.GetMethodParameters("SetDNSServerSearchOrder")) {
								// Splitting on spaces with RemoveEmptyEntries accepts the getter's
								// own format, trailing space included, so a read value can be
								// written back unchanged.
								methodParameters["DNSServerSearchOrder"] = text.Split(new char[] {
										' '
									}, StringSplitOptions.RemoveEmptyEntries);
								managementObject.InvokeMethod("SetDNSServerSearchOrder", methodParameters, null);
								// The handler is called directly here because the setter treats a
								// DNS change as an address change for subscribers.
								GroupSettings.OnNetworkAddressChanged(null, null);
							}
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
			}
		}

		public static bool DHCP {
			get {
				bool result = false;
				try {
					NetworkInterface networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
					if (networkInterface == null)
						return false;
					result = networkInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
				return result;
			}
			set {
				// Skips all WMI work when the adapter is already in the requested mode. A missing
				// interface reads as false, so asking for false then does nothing.
				bool dHCP = GroupSettings.DHCP;
				if (value == dHCP)
					return;
				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapterConfiguration()) {
						if (managementObject == null) {
							GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot enable DHCP on this adaptor - WMI config object is not found.");
							return;
						} else if (value) {
							// EnableDHCP switches addressing to DHCP. SetDNSServerSearchOrder is
							// then called without parameters to drop any static DNS list.
							managementObject.InvokeMethod("EnableDHCP", null);
							managementObject.InvokeMethod("SetDNSServerSearchOrder", null);
						} else {
							// Turning DHCP off applies the fixed address and mask literals below,
							// not the values the adapter held before.
							using (ManagementBaseObject methodParameters = managementObject.GetMethodParameters("EnableStatic")) {
								methodParameters["SubnetMask"] = new string[] {
									"255.255.255.0"
								};
								methodParameters["IPAddress"] = new string[] {
									"192.168.1.253"
								};
								managementObject.InvokeMethod("EnableStatic", methodParameters, null);
							}
						}
					}
				} catch (Exception ex) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
				}
			}
		}

		public static bool Enabled {
			// Reads NetEnabled from the Win32_NetworkAdapter object, not from the configuration
			// object the other properties use. A missing adapter, a null property, or an exception
			// all give false.
			get {
				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapter()) {
						if (managementObject == null)
							return false;
						if (managementObject.GetPropertyValue("NetEnabled") != null)
							return (bool)managementObject.GetPropertyValue("NetEnabled");
					}
				} catch (Exception) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Could not get state!");
				}
				return false;
			}
			set {
				// The getter is checked first, and NetEnabled is checked again on a fresh WMI
				// object before Enable or Disable is called. The call is made only when the state
				// really differs.
				bool enabled = GroupSettings.Enabled;
				if (value == enabled)
					return;
				try {
					using (ManagementObject managementObject = GroupSettings.GetAdapter()) {
						if (managementObject == null)
							return;
						if (managementObject.GetPropertyValue("NetEnabled") != null) {
							bool flag = (bool)managementObject.GetPropertyValue("NetEnabled");
							if (value != flag)
								managementObject.InvokeMethod(value ? "Enable" : "Disable", null);
						}
					}
				} catch (Exception) {
					GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Could not set state!");
				}
			}
		}

		/// <summary>
		/// Full mode dumps every adapter configuration, then every adapter, in MOF text and
		/// returns. In that case the interface list at the end is never printed. Short mode prints
		/// only the main adapter and its configuration, then the list. After an exception the list
		/// is still printed.
		/// </summary>
		internal static void PrintState(bool full = false) {
			try {
				if (full) {
					using (ManagementObjectCollection managementObjectCollection = GroupSettings.GetInstances("Win32_NetworkAdapterConfiguration")) {
						List<ManagementObject> list = managementObjectCollection.Cast<ManagementObject>().ToList<ManagementObject>();
						list.ForEach(new Action<ManagementObject>(GroupSettings.PrintConfiguration));
					}
					Console.WriteLine("************************************************");
					using (ManagementObjectCollection managementObjectCollection2 = GroupSettings.GetInstances("Win32_NetworkAdapter")) {
						List<ManagementObject> list2 = managementObjectCollection2.Cast<ManagementObject>().ToList<ManagementObject>();
						list2.ForEach(new Action<ManagementObject>(GroupSettings.PrintAdapter));
					}
					return;
				} else {
					using (ManagementObject managementObject = GroupSettings.GetAdapter()) {
						if (managementObject != null)
							Console.WriteLine("Properties:  {0}", managementObject.GetText(TextFormat.Mof));
					}
					using (ManagementObject managementObject2 = GroupSettings.GetAdapterConfiguration()) {
						if (managementObject2 != null)
							Console.WriteLine("Config:  {0}", managementObject2.GetText(TextFormat.Mof));
					}
				}
			} catch (Exception) {
				GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "PrintState error!");
			}
			// Runs outside the try block, so an exception here reaches the caller.
			NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int i = 0; i < allNetworkInterfaces.Length; i++) {
				NetworkInterface networkInterface = allNetworkInterfaces[i];
				Console.WriteLine("{0}, {1}, {2}", networkInterface.NetworkInterfaceType, networkInterface.OperationalStatus, networkInterface.Description);
			}
		}

		/// <summary>
		/// Returns the configuration object whose MACAddress matches the main adapter, or null;
		/// callers dispose it with using.
		/// </summary>
		private static ManagementObject GetAdapterConfiguration() {
			using (ManagementObjectCollection managementObjectCollection = GroupSettings.GetInstances("Win32_NetworkAdapterConfiguration"))
				return GroupSettings.FindMainAdapter(managementObjectCollection);
		}

		private static ManagementObject GetAdapter() {
			using (ManagementObjectCollection managementObjectCollection = GroupSettings.GetInstances("Win32_NetworkAdapter"))
				return GroupSettings.FindMainAdapter(managementObjectCollection);
		}

		/// <summary>
		/// FirstOrDefault keeps the first match in WMI enumeration order if several objects share
		/// the MAC address.
		/// </summary>
		private static ManagementObject FindMainAdapter(ManagementObjectCollection collection) {
			IEnumerable<ManagementObject> managementObjects = collection.Cast<ManagementObject>();
			ManagementObject result = managementObjects.FirstOrDefault(new Func<ManagementObject, bool>(GroupSettings.IsMainAdapter));
			return result;
		}

		/// <summary>
		/// The ManagementClass is disposed as soon as GetInstances returns. The collection itself
		/// goes to the caller, who disposes it with using.
		/// </summary>
		private static ManagementObjectCollection GetInstances(string className) {
			ManagementClass managementClass = null;
			ManagementObjectCollection result;
			using (managementClass = new ManagementClass(className))
				result = managementClass.GetInstances();
			return result;
		}

		/// <summary>
		/// The handlers are added before the MAC lookup, so they stay subscribed even when it
		/// fails. Each extra call adds them again, and every event is then delivered more than
		/// once.
		/// </summary>
		public static void Initialize() {
			NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(GroupSettings.OnNetworkAddressChanged);
			NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(GroupSettings.OnNetworkAvailabilityChanged);
			if (!GroupSettings.LoadMainMacAddress()) {
				GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "Error, cannot find the main ethernet interface!");
				return;
			}
			GroupSettings.ConfigEnabled = true;
		}

		/// <summary>
		/// Reads IP for the trace message, which runs a full interface lookup on every
		/// notification.
		/// </summary>
		private static void OnNetworkAddressChanged(object sender, EventArgs e) {
			GroupSettings.traceSource.TraceEvent(TraceEventType.Verbose, 0, "Network address changed.");
			GroupSettings.traceSource.TraceEvent(TraceEventType.Verbose, 0, "Network address is {0}", new object[] {
				GroupSettings.IP
			});
			EventHandler<EventArgs> eventHandler;
			// The delegate is copied to a local first, so a subscriber removed on another thread
			// between the check and the call does not cause a null invocation.
			if ((eventHandler = GroupSettings.NetworkAddressChanged) != null)
				eventHandler(null, new EventArgs());
		}

		private static void OnNetworkAvailabilityChanged(object sender, EventArgs e) {
			GroupSettings.traceSource.TraceEvent(TraceEventType.Verbose, 0, "Network availability changed.");
			// The interface may be null here; the trace then shows a null status next to the WMI
			// Enabled value.
			NetworkInterface networkInterface = GroupSettings.GetEthernetByMacAddr(GroupSettings.MainEthMacAddr);
			GroupSettings.traceSource.TraceEvent(TraceEventType.Verbose, 0, "Network is {0} {1}", new object[] {
				networkInterface != null ? (object)networkInterface.OperationalStatus : null,
				GroupSettings.Enabled
			});
			EventHandler<EventArgs> eventHandler;
			if ((eventHandler = GroupSettings.NetworkAddressChanged) != null)
				eventHandler(null, new EventArgs());
		}

		/// <summary>
		/// Returns the Ethernet interface whose physical address equals macAddress with colons
		/// removed, or null. The string comparison is case-sensitive.
		/// </summary>
		public static NetworkInterface GetEthernetByMacAddr(string macAddress) {
			if (macAddress == null)
				return null;
			NetworkInterface result = null;
			try {
				IEnumerable<NetworkInterface> ethernetInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(new Func<NetworkInterface, bool>(GroupSettings.IsEthernet));
				if (ethernetInterfaces.Any<NetworkInterface>()) {
					// First throws when no interface matches; the catch turns that into null, the
					// same result as having no Ethernet interfaces at all.
					result = ethernetInterfaces.First(networkInterface => networkInterface.GetPhysicalAddress().ToString() == macAddress.Replace(":", string.Empty));
				}
			} catch (Exception) {
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Any non-blank string counts as found; its format is not checked here.
		/// </summary>
		private static bool LoadMainMacAddress() {
			bool result;
			try {
				GroupSettings.MainEthMacAddr = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
				result = !string.IsNullOrWhiteSpace(GroupSettings.MainEthMacAddr);
			} catch (Exception) {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// An empty hostName means the local host. The result lists only addresses of addrFamily,
		/// IPv4 by default. It is null on a resolution error, but an empty array when the name
		/// resolves to no address of that family.
		/// </summary>
		public static IPAddress[] GetHostIPAddresses(string hostName = "", AddressFamily addrFamily = AddressFamily.InterNetwork) {
			IPAddress[] hostAddress = null;
			try {
				if (string.IsNullOrEmpty(hostName))
					hostName = Dns.GetHostName();
				hostAddress = Dns.GetHostEntry(hostName).AddressList;
				List<IPAddress> addresses = hostAddress.ToList<IPAddress>();
				hostAddress = addresses.Where(ip => ip.AddressFamily == addrFamily).ToArray<IPAddress>();
			} catch (Exception ex) {
				GroupSettings.traceSource.TraceEvent(TraceEventType.Error, 0, "GetHostIPAddresses: exception '{0}' when trying to get address for '{1}'", new object[] {
					ex.Message,
					hostName
				});
				hostAddress = null;
			}
			return hostAddress;
		}

		public static bool IsValidIPv4(string address) {
			if (string.IsNullOrWhiteSpace(address))
				return false;
			string[] array = address.Split(new char[] {
				'.'
			});
			if (array.Count<string>() != 4)
				return false;
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++) {
				string text = array2[i];
				int num = 0;
				if (!int.TryParse(text, out num))
					return false;
				if (num < 0 || num > 255)
					return false;
			}
			return true;
		}

		/// <summary>
		/// This and the three predicates below keep only IPv4 (InterNetwork) entries for the
		/// getters above.
		/// </summary>
		private static bool IsIPv4Address(UnicastIPAddressInformation address) {
			return address.Address.AddressFamily == AddressFamily.InterNetwork;
		}

		private static bool IsIPv4Gateway(GatewayIPAddressInformation gateway) {
			return gateway.Address.AddressFamily == AddressFamily.InterNetwork;
		}

		private static bool IsIPv4MaskSource(UnicastIPAddressInformation address) {
			return address.Address.AddressFamily == AddressFamily.InterNetwork;
		}

		private static bool IsIPv4Dns(IPAddress address) {
			return address.AddressFamily == AddressFamily.InterNetwork;
		}

		private static void PrintConfiguration(ManagementObject configuration) {
			Console.WriteLine(configuration.GetText(TextFormat.Mof));
		}

		private static void PrintAdapter(ManagementObject adapter) {
			Console.WriteLine(adapter.GetText(TextFormat.Mof));
		}

		/// <summary>
		/// The as-string check rejects adapters with no MAC address, and non-string values, before
		/// the cast. Colons are stripped from the WMI value only, and the comparison is
		/// case-sensitive.
		/// </summary>
		private static bool IsMainAdapter(ManagementObject managementObject) {
			return !string.IsNullOrWhiteSpace(managementObject.GetPropertyValue("MACAddress") as string) && ((string)managementObject.GetPropertyValue("MACAddress")).Replace(":", "") == GroupSettings.MainEthMacAddr;
		}

		/// <summary>
		/// Only the Ethernet interface type is accepted, so GetEthernetByMacAddr finds no other
		/// adapter kinds, wireless included.
		/// </summary>
		private static bool IsEthernet(NetworkInterface networkInterface) {
			return networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
		}
	}
}
