/*
 * Reads and changes the settings of one network adapter through WMI, finding the adapter by the
 * GUID string given to the constructor. Each public operation builds a fresh query through
 * CreateAndRunQuery, against either Win32_NetworkAdapter (physical adapters only) or
 * Win32_NetworkAdapterConfiguration. It takes the first matching object, reads from it or invokes
 * a WMI method on it, and disposes the query when the using block ends. The setter methods return
 * true only when the WMI method's returnValue is 0, and they log any other code. Restart runs a
 * disable-then-enable cycle on a pool thread. A lock lets only one restart run at a time per
 * instance, and IsRestarting reports progress.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace PRIRORA.NetworkUtils
{
    public class AdapterWmiConfig
    {
        /// <summary>
        /// The clause ends in "GUID=" so that CreateAndRunQuery can append the quoted GUID. The
        /// PhysicalAdapter filter leaves out adapters that WMI does not mark as physical.
        /// </summary>
        private const string HardwareInfoQueryStr = @"SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=""True"" AND GUID=";
        /// <summary>
        /// Matches the configuration object whose SettingID equals the same GUID string that the
        /// hardware query uses.
        /// </summary>
        private const string ConfigInfoQueryStr = @"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID=";
        /// <summary>
        /// Used by SetFixedMode when the caller passes a null or blank address.
        /// </summary>
        public const string DefaultStaticIpAddress = "192.168.1.253";
        private readonly SeverityTraceSource m_trace;
        /// <summary>
        /// Taken with Monitor.TryEnter in RestartAction. A second restart that overlaps the first
        /// is logged and dropped, not queued.
        /// </summary>
        private readonly object m_adapterRestartLock = new object();
        private readonly NetAdapterId m_id;
        /// <summary>
        /// Used in every query and in the registry path. When it is null or whitespace, every query
        /// comes back null and each getter falls back to its default result.
        /// </summary>
        private readonly string m_guidStr;

        public AdapterWmiConfig( string adapterGuidStr, NetAdapterId id, SeverityTraceSource trace )
        {
            m_id = id;
            m_trace = trace;
            m_guidStr = adapterGuidStr;
        }

        /// <summary>
        /// Set and cleared only by RestartAction on its pool thread, around the disable/enable
        /// pair.
        /// </summary>
        public bool IsRestarting { get; private set; }

        public IpSettings GetIpSettings()
        {
            IpSettings settings = new IpSettings( "0.0.0.0" );
            try
            {
                using (WmiQuery q = GetAdapterConfigQuery())
                {
                    if (null != q)
                    {
                        // A non-null query always has at least one result, because
                        // CreateAndRunQuery returns null otherwise. So First does not throw on an
                        // empty sequence here.
                        ManagementObject ob = GetFirstManagementObject( q );
                        settings = AdapterWmiUtils.GetIpSettings( ob );
                    }
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "GetIpSettings failed for {0} with ex {1}", m_id, ex );
                throw;
            }
            return settings;
        }

        /// <summary>
        /// Same pattern as GetIpSettings: a default HwSettings when nothing matches, and
        /// log-then-rethrow on exceptions.
        /// </summary>
        public HwSettings GetHwSettings()
        {
            HwSettings settings = new HwSettings();
            try
            {
                using (WmiQuery q = GetAdapterHwInfoQuery())
                {
                    if (null != q)
                    {
                        ManagementObject ob = GetFirstManagementObject( q );
                        settings = AdapterWmiUtils.GetHwSettings( ob );
                    }
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "GetHwSettings failed for {0} with ex {1}", m_id, ex );
                throw;
            }
            return settings;
        }

        /// <summary>
        /// For callers that already hold a Win32_NetworkAdapter object, such as a clone from
        /// GetHardwareManagementObjectClone. The only thing it adds is the error log before
        /// rethrowing.
        /// </summary>
        public HwSettings GetHwSettings( ManagementObject ob )
        {
            try
            {
                return AdapterWmiUtils.GetHwSettings( ob );
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "GetHwSettings failed for {0} with ex {1}", m_id, ex );
                throw;
            }
        }

        /// <summary>
        /// Returns true only when a change of state was needed and WMI Enable/Disable returned 0.
        /// It returns false when there is no GUID or no match, when NetEnabled is null, when the
        /// adapter is already in the requested state, or on a non-zero code. WMI exceptions are not
        /// caught here.
        /// </summary>
        public bool SetAdapterEnabled( bool enabled )
        {
            using (WmiQuery q = GetAdapterHwInfoQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    // NetEnabled is checked for null before the cast, because unboxing null to
                    // bool would throw. With a null value no change is attempted.
                    if (null != ob.GetPropertyValue( "NetEnabled" ))
                    {
                        bool isCurrentlyEnabled = (bool)ob.GetPropertyValue( "NetEnabled" );

                        if (enabled != isCurrentlyEnabled)
                        {
                            // The method name is chosen from the flag and takes no input
                            // parameters. The uint32 returnValue out-parameter carries the WMI
                            // result code.
                            UInt32 retVal = (UInt32)(ob.InvokeMethod( ( enabled ? "Enable" : "Disable" ), null, null )["returnValue"]);
                            if ((uint)0 == retVal)
                            {
                                return true;
                            }
                            else
                            {
                                m_trace.TraceEvent( TraceEventType.Error, 0, "SetAdapterEnabled failed for {0} with code {1}", m_id, retVal );
                            }
                        }
                        else
                        {
                            m_trace.TraceEvent( TraceEventType.Warning, 0, "SetAdapterEnabled adapter {0} is already in state {1}", m_id, enabled );
                        }
                    }
                }
            }
            return false;
        }

        public bool SetFixedMode( string ipAddress = null, string netMask = null )
        {
            string[] addrs = string.IsNullOrWhiteSpace(ipAddress) ? new string[]{DefaultStaticIpAddress} : new string[]{ipAddress};
            string[] nets = string.IsNullOrWhiteSpace(netMask) ? new string[] { "255.255.255.0" } : new string[] { netMask };

            return CallEnableStatic( addrs, nets );
        }

        /// <summary>
        /// Returns true as soon as EnableDHCP returns 0, and false when the adapter is not found or
        /// the code is non-zero.
        /// </summary>
        public bool SetDhcpMode()
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    UInt32 retVal = (UInt32)(ob.InvokeMethod( "EnableDHCP", null, null )["returnValue"]);
                    if ((uint)0 == retVal)
                    {
                        // Called with no arguments, and only after EnableDHCP succeeds. Its return
                        // value is not read, so it does not affect the result.
                        ob.InvokeMethod( "SetDNSServerSearchOrder", null );
                        return true;
                    }
                    else
                    {
                        m_trace.TraceEvent( TraceEventType.Error, 0, "SetDhcpMode EnableDHCP failed for {0} with code {1}", m_id, retVal );
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the gateway list with the single given address, using cost metric 1.
        /// </summary>
        public bool SetFixedGateway( string gatewayAddr )
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    using (ManagementBaseObject p = ob.GetMethodParameters( "SetGateways" ))
                    {
                        p["DefaultIPGateway"] = new string[] { gatewayAddr };
                        // GatewayCostMetric pairs index-wise with DefaultIPGateway, so it has one
                        // entry per gateway.
                        int[] metrics = new int[] { 1 };
                        p["GatewayCostMetric"] = metrics;

                        UInt32 retVal = (UInt32)(ob.InvokeMethod( "SetGateways", p, null )["returnValue"]);
                        if ((uint)0 == retVal)
                        {
                            return true;
                        }
                        else
                        {
                            m_trace.TraceEvent( TraceEventType.Error, 0, "SetFixedGateway failed for {0} with code {1}", m_id, retVal );
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The array is passed as is. Its order becomes the DNS server search order.
        /// </summary>
        public bool SetFixedDns( string[] dnsAddrs )
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    using (ManagementBaseObject p = ob.GetMethodParameters( "SetDNSServerSearchOrder" ))
                    {
                        p["DNSServerSearchOrder"] = dnsAddrs;
                        UInt32 retVal = (UInt32)(ob.InvokeMethod( "SetDNSServerSearchOrder", p, null )["returnValue"]);
                        if ((uint)0 == retVal)
                        {
                            return true;
                        }
                        else
                        {
                            m_trace.TraceEvent( TraceEventType.Error, 0, "SetFixedDns failed for {0} with code {1}", m_id, retVal );
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns InvalidOrError only when there is no GUID or no matching adapter. Exceptions are
        /// logged and rethrown.
        /// </summary>
        public ConfigManagerErrorCode GetConfigManagerErrorCode()
        {
            ConfigManagerErrorCode retVal = ConfigManagerErrorCode.InvalidOrError;
            try
            {
                using (WmiQuery q = GetAdapterHwInfoQuery())
                {
                    if (null != q)
                    {
                        ManagementObject ob = GetFirstManagementObject( q );
                        return AdapterWmiUtils.GetConfigManagerErrorCode( ob );
                    }
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "GetConfigManagerErrorCode failed for {0} with ex {1}", m_id, ex );
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// ushort.MaxValue signals that the adapter was not found. Exceptions from the query are
        /// not caught here.
        /// </summary>
        public UInt16 GetNetConnectionStatus()
        {
            using (WmiQuery q = GetAdapterHwInfoQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    return AdapterWmiUtils.GetNetConnectionStatus( ob );
                }
            }
            return ushort.MaxValue;
        }

        public void WriteWmiHarwareInfoToConsole()
        {
            using (WmiQuery q = GetAdapterHwInfoQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    // Dumps the object as MOF text, with each "\n" replaced by "\n\r" before it is
                    // written to the console.
                    Console.WriteLine( ( ob != null ? ob.GetText( TextFormat.Mof ) : @"Win32_NetworkAdapter WMI info not available." ).Replace( "\n", "\n\r" ) );
                }
            }
        }

        public void WriteWmiConfigInfoToConsole()
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    Console.WriteLine( ( ob != null ? ob.GetText( TextFormat.Mof ) : @"Win32_NetworkAdapterConfiguration WMI info not available." ).Replace( "\n", "\n\r" ) );
                }
            }
        }

        /// <summary>
        /// Returns "" when there is no GUID or no configuration object. Otherwise AdapterWmiUtils
        /// picks the gateway.
        /// </summary>
        public string GetFirstValidGatewayAddress()
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    return AdapterWmiUtils.GetFirstValidGateWay( ob );
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a Clone of the first match, so the caller holds its own object after the query
        /// is disposed at the end of the using block. Returns null when the adapter is not found.
        /// </summary>
        public ManagementObject GetHardwareManagementObjectClone()
        {
            using (WmiQuery q = GetAdapterHwInfoQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    if (null != ob)
                    {
                        return ob.Clone() as ManagementObject;
                    }
                }
            }
            return null;
        }

        public ManagementObject GetConfigManagementObjectClone()
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    if (null != ob)
                    {
                        return ob.Clone() as ManagementObject;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Fire-and-forget: it returns at once and reports no result. Callers watch IsRestarting to
        /// see whether a restart is still in progress.
        /// </summary>
        public void Restart()
        {
            Task.Run( () => RestartAction() );
        }

        private void RestartAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "Adapter Restart Thread for " + m_id );
                // TryEnter with no timeout returns false at once if another restart already holds
                // the lock.
                if (Monitor.TryEnter( m_adapterRestartLock ))
                {
                    try
                    {
                        IsRestarting = true;

                        // Disable and then enable the network adapter
                        SetAdapterEnabled( false );
                        // Disable must come before enable. Both results are ignored, and an
                        // exception from the disable call skips the enable.
                        SetAdapterEnabled( true );
                    }
                    catch (Exception ex)
                    {
                        m_trace.TraceEvent( TraceEventType.Error, 0, "AsyncRestartAction for {0} threw {1}", m_id, ex );
                    }
                    finally
                    {
                        // Runs in finally so the flag is cleared even when a call throws.
                        IsRestarting = false;
                    }
                    // Always reached once the lock is held, because the catch above swallows any
                    // Exception. This frees the lock for the next Restart.
                    Monitor.Exit( m_adapterRestartLock );
                }
                else
                {
                    m_trace.TraceEvent( TraceEventType.Error, 0, "AsyncRestartAction adapter {0} is already restarting", m_id );
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "RestartAction: Exception: {0}", ex );
                // Rethrows only when the process-wide setting says unhandled exceptions should end
                // the process. Otherwise the exception is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Clears the thread's debug name on every exit path, because the pool thread is
                // reused.
                ThreadManager.ClearDebugName();
            }
        }

        // To navigate the serivce names in the REGEDIT control panel,
        // first get the GUID of the service and then look at:
        // HKEY_LOCAL_MACHINE \ SYSTEM \ CurrentControlSet \ services \ Tcpip \ Parameters \ Interfaces \ <service-guid>

        private void SetFixedModeRegistryAddresses( string[] ipAddrs, string[] netMasks )
        {
            // Writes a static configuration straight into the Tcpip interface key: EnableDHCP=0,
            // plus multi-string IPAddress and SubnetMask arrays that pair index-wise. If the key
            // is absent, OpenSubKey returns null and SetValue throws. That exception, like any
            // other, is logged and swallowed.
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\" + m_guidStr, true ))
                {
                    rk.SetValue( "EnableDHCP", 0 );
                    rk.SetValue( "IPAddress", ipAddrs, RegistryValueKind.MultiString );
                    rk.SetValue( "SubnetMask", netMasks, RegistryValueKind.MultiString );
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent( TraceEventType.Error, 0, "SetFixedModeRegistryAddresses failed for {0} with exn {1}", m_id, ex );
            }
        }

        /// <summary>
        /// Sends parallel address and mask arrays to EnableStatic. Returns true only on returnValue
        /// 0, and false when the adapter is not found or the code is non-zero.
        /// </summary>
        private bool CallEnableStatic( string[] ipAddrs, string[] netMasks )
        {
            using (WmiQuery q = GetAdapterConfigQuery())
            {
                if (null != q)
                {
                    ManagementObject ob = GetFirstManagementObject( q );
                    using (ManagementBaseObject p = ob.GetMethodParameters( "EnableStatic" ))
                    {
                        // Set up the method
                        p["SubnetMask"] = netMasks;
                        p["IPAddress"] = ipAddrs;
                        UInt32 retVal = (UInt32)(ob.InvokeMethod( "EnableStatic", p, null )["returnValue"]);
                        if ((uint)0 == retVal)
                        {
                            return true;
                        }
                        else
                        {
                            m_trace.TraceEvent( TraceEventType.Error, 0, "CallEnableStatic failed for {0} with code {1}", m_id, retVal );
                        }
                    }
                }
            }
            return false;
        }

        private WmiQuery GetAdapterConfigQuery()
        {
            return CreateAndRunQuery( ConfigInfoQueryStr );
        }

        private WmiQuery GetAdapterHwInfoQuery()
        {
            return CreateAndRunQuery( HardwareInfoQueryStr );
        }

        /// <summary>
        /// Appends the quoted GUID to the prefix and runs the query. For example, a GUID string abc
        /// gives ...WHERE SettingID="abc". It returns the query only when it has at least one
        /// result, and the caller then owns it and must dispose it.
        /// </summary>
        private WmiQuery CreateAndRunQuery( string queryStr )
        {
            if (string.IsNullOrWhiteSpace( m_guidStr ))
            {
                m_trace.TraceEvent( TraceEventType.Warning, 0, "CreateAndRunQuery: the adapter {0} has no GUID to identify it when running query {1}", m_id, queryStr );
                return null;
            }
            WmiQuery q = new WmiQuery( queryStr + string.Format( @"""{0}""", m_guidStr ), m_trace );
            q.Run();
            if (q.NumResults != 0)
            {
                return q;
            }
            // Disposed here because the caller receives null and cannot dispose it.
            q.Dispose();
            m_trace.TraceEvent( TraceEventType.Warning, 0, "CreateAndRunQuery: cannot find any WMI data for {0} with query {1}", m_id, queryStr );
            return null;
        }

        private ManagementObject GetFirstManagementObject( WmiQuery q )
        {
            // First throws on an empty sequence. Every caller passes only queries returned by
            // CreateAndRunQuery, which have results.
            return q.Objects.Cast<ManagementObject>().First();
        }
    }
}
