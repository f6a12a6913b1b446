/*
 * Answers remote queries about this process and its machine, exposed as a WCF service whose
 * behavior makes one instance serve every call and accept messages sent to any address. Every
 * operation has the same shape: it tags the current thread with a debug name, reads one value from
 * a local source (ProcessUtil, HostNetworkInfo, NetworkDatabase, NetworkServiceManager,
 * NetworkGroupManager or Environment), and returns it. On an exception it traces an error and
 * returns a fallback of "Failed", 0, false or null. The finally block then clears the debug name.
 * Only KnowsAboutThisMachineAndComponent and LearnAboutUs act on data from the caller, and both
 * hand it straight to NetworkDatabase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>    
    /// Information class implements for IInformationService interface and keep alive service.    
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    public class InformationService : KeepAliveService, IInformationService
    {
        /// <summary>
        /// Trace source for tracing messages from InformationService.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InformationService");

        /// <summary>
        /// The constructor has no body, but the m_softwareVersion initializer below runs when the
        /// instance is built. SoftwareVersion therefore reports the version that was read at that
        /// moment, not one read again on each call.
        /// </summary>
        public InformationService()
        {
        }

        /// <summary>    
        /// Our Interface Version Number    
        /// </summary>
        public const int CurrentVersion = 9;

        /// <summary>    
        /// Gets Informatio version.    
        /// </summary>
        /// <returns>information version</returns> 
        public int InformationVersion()
        {
            try
            {
                // The finally block clears this name on every path, including the return inside
                // try. That keeps the name from staying on the thread after the call ends.
                ThreadManager.AddAndSetDebugName("InformationService.InformationVersion");
                return CurrentVersion;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "InformationVersion: Failed with exception {0}", e);
                // 0 on failure differs from CurrentVersion (9), so a failed call can be told apart
                // from a real answer.
                return 0;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets machine name.    
        /// </summary>
        /// <returns>machine name</returns> 
        public string MachineName()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.MachineName");
                // The machine name comes from ProcessUtil rather than being cached here, so each
                // call reads it again.
                return ProcessUtil.MachineName;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "MachineName: Failed with exception {0}", e);
                // "Failed" is the fallback text used by every string-returning operation in this
                // class.
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets ip address.    
        /// </summary>
        /// <returns>address</returns> 
        public string IpAddress()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.IpAddress");

                // Get the main network card address, or the loopback address.
                return Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "IpAddress: Failed with exception {0}", e);
                // "Failed" here stands in for an address, so anything parsing the reply as an IP
                // address gets text that is not one.
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets component types.    
        /// </summary>
        /// <returns>component type</returns> 
        public string ComponentType()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.ComponentType");
                // The component type is sent as its ToString text, the string form that
                // ComponentInformation and MachineInformation use to name components.
                return NetworkDatabase.Instance.ComponentType.ToString();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ComponentType: Failed with exception {0}", e);
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets available services.    
        /// </summary>
        /// <returns>available list of service</returns> 
        public List<ServiceInformation> AvailableServices()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.AvailableServices");

                // A new list is built on every call, so callers never receive the manager's own
                // collection.
                var serviceList = new List<ServiceInformation>();

                foreach (var service in NetworkServiceManager.Instance.GetServiceList())
                {
                    // Services whose ServiceAvailable is false are left out. An empty list
                    // therefore means no service is available right now, not that the call failed.
                    if (service.ServiceAvailable)
                    {
                        // Only the type name and base addresses are copied into a fresh
                        // ServiceInformation. The reply carries just these two fields and no other
                        // state of the manager's service objects.
                        var si = new ServiceInformation
                        {
                            ServiceTypeName = service.ServiceTypeName,
                            BaseAddresses = service.BaseAddresses
                        };
                        serviceList.Add(si);
                    }
                }
                return serviceList;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "AvailableServices: Failed with exception {0}", e);
                // Failure returns null rather than an empty list, which lets a caller tell an
                // exception apart from having no available services.
                return null;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets users name.    
        /// </summary>
        /// <returns>user name</returns> 
        public string UserName()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.UserName");
                // This is the account running this process, not necessarily the user signed in at
                // the machine.
                return Environment.UserName;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UserName: Failed with exception {0}", e);
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets network group.    
        /// </summary>
        /// <returns>network group</returns> 
        public string NetworkGroup()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.NetworkGroup");
                // The group and the two values below come from the NetworkGroupManager singleton
                // at call time, so a change there shows up on the next query.
                return NetworkGroupManager.Instance.GetNetworkGroup();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "NetworkGroup: Failed with exception {0}", e);
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets network index.    
        /// </summary>
        /// <returns>network index</returns> 
        public int NetworkIndex()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.NetworkIndex");
                return NetworkGroupManager.Instance.GetNetworkIndex();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "NetworkIndex: Failed with exception {0}", e);
                // On failure the result is 0.
                return 0;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets the part of main control surface.    
        /// </summary>
        /// <returns>the part of main control surface</returns> 
        public bool PartOfMainControlSurface()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.PartOfMainControlSurface");
                return NetworkGroupManager.Instance.GetPartOfMainControlSurface();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "PartOfMainControlSurface: Failed with exception {0}", e);
                // On failure this reports the machine as not part of the main control surface.
                return false;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        // A string containing the product version and file version of the running executable.
        private readonly string m_softwareVersion = $"{ProcessUtil.ExecutableVersionInfo.ProductVersion} ({ProcessUtil.ExecutableVersionInfo.FileVersion})";

        /// <summary>    
        /// Gets software version.    
        /// </summary>
        /// <returns>software version</returns> 
        public string SoftwareVersion()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.SoftwareVersion");
                return m_softwareVersion;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SoftwareVersion: Failed with exception {0}", e);
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Gets machine rank.    
        /// </summary>
        /// <returns>machine rank</returns> 
        public string MachineRank()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.MachineRank");
                // MachineRank is sent as its ToString text; MachineInformation stores it as a
                // MachineRank value.
                return NetworkGroupManager.Instance.GetMachineRank().ToString();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "MachineRank: Failed with exception {0}", e);
                return "Failed";
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Do we know about the given machine and component.    
        /// </summary>
        /// <param name="machineIp">machine ip</param> 
        /// <param name="componentType">component type</param>
        /// <returns>boolean</returns> 
        public bool KnowsAboutThisMachineAndComponent(string machineIp, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.KnowsKnowsAboutThisMachineAndComponentAboutUs");
                // A remote peer calls this to ask whether this node's NetworkDatabase holds the
                // given machine IP and component type. The answer comes entirely from the
                // database.
                return NetworkDatabase.Instance.DoWeKnowAboutMachineAndComponent(machineIp, componentType);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "KnowsAboutUs: Failed with exception {0}", e);
                // An exception gives the same answer as "does not know", false.
                return false;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>    
        /// Learns about Information.    
        /// </summary>
        /// <param name="iInformationUri">iInformation Uri</param>   
        /// <param name="reason">reason</param>  
        /// <returns>result</returns> 
        public bool LearnAboutUs(string iInformationUri, string reason)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InformationService.LearnAboutUs");
                // The caller's endpoint URI and reason go straight to the database, and its
                // boolean result is returned unchanged. This method adds no checks of its own.
                return NetworkDatabase.Instance.InjectIInformationEndpoint(iInformationUri, reason);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "LearnAboutUs: Failed with exception {0}", e);
                // A failure here reports false, the same value the database would return for a
                // rejected endpoint.
                return false;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
