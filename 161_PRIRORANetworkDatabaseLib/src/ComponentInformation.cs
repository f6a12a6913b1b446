using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>
    /// Represents a system component. These are things like the channel views, meter display, SRM, etc.
    /// Each machine will usually have several of these. They each have multiple Services, which relate
    /// back to the remote and local endpoints declared in Networking.cs.
    /// </summary>
    public class ComponentInformation
    {
        /// <summary>
        /// Trace source for tracing messages from ComponentInformation methods.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ComponentInformation");

        /// <summary>
        /// oOnline status with reason.
        /// </summary>
        private bool m_online;
        
        /// <summary>
        /// The machine where this component is based.
        /// </summary>
        private readonly MachineInformation m_machineInformation;
        
        /// <summary>
        /// A component is happening somewhere in the system. Initially it has no services.
        /// </summary>
        /// <param name="componentType">enum as a string, e.g. BroadcastTestHarness</param>
        /// <param name="machineInformation">MachineInformation object belonging to the machine where this component is found</param>
        public ComponentInformation(string componentType, MachineInformation machineInformation)
        {
            // AvailableServices is not set here and stays null until something assigns it. Lookups
            // and Show on a new component will throw until then.
            ComponentType = componentType;
            m_machineInformation = machineInformation;
        }

        /// <summary>
        /// Version of this object type.
        /// </summary>
        public int DiscoveryVersion { get; set; }

        /// <summary>
        /// Name of the component.
        /// </summary>
        public string ComponentType { get; private set; }

        /// <summary>
        /// When did we last get a response about this component from discovery.
        /// </summary>
        public int LastContactTicks { get; set; }

        /// <summary>
        /// A list of available services discovered in this component.
        /// </summary>
        public List<ServiceInformation> AvailableServices { get; internal set; }

        /// <summary>
        /// This comes in handy for timing out components that just don't respond any more.
        /// </summary>
        public int DiscoveredOnPass { get; set; }

        /// <summary>
        /// The IPv4 Address or name of the network entity that set this record
        /// </summary>
        public string LastUpdatedBy { get; set; }

        /// <summary>
        /// Online/Offline
        /// </summary>
        public bool Online => m_online;

        /// <summary>
        /// A description of the reason the machine went Online/Offline
        /// </summary>
        public string OnlineOfflineReason { get; private set; }

        /// <summary>
        /// Discovered on the local pass means the Information Service is
        /// broadcast locally by this component on the configured network
        /// interface. Discovered on local pass means therefore it really
        /// can be talked to because there are no routers etc in the way
        /// </summary>
        public bool DiscoveredLocally { get; set; }

        /// <summary>
        /// Keeps track of whether we got the local id. Not sure how useful this is any more.
        /// </summary>
        public int DiscoveredOnLocalPass { get; set; }

        /// <summary>
        /// A string containing the version number of the software domain folder
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// How long it took to get the information from this component. Just for showing progress.
        /// </summary>
        public int TimeTakenToGetInformation { get; set; }

        /// <summary>
        /// How long it took to get the information from this component. Just for showing progress.
        /// </summary>
        public int MaxTimeTakenToGetInformation { get; set; }

        /// <summary>
        /// A service couldn't contact this component, or it claims it doesn't know about it, or
        /// it has inject its information into us once
        /// </summary>
        public bool? KnowsAboutUs { get; set; }

        /// <summary>
        /// Finds a service for this component for a particular service type.
        /// </summary>
        /// <param name="serviceType">Service type to find</param>
        /// <returns>found or null</returns>
        public ServiceInformation GetServiceInformationForServiceType(string serviceType)
        {
            //
            // Look for a full match first, then if we didn't find it, just one part of it.
            //

            var found = AvailableServices.FindAll(si => si.ServiceTypeName == serviceType);
            // An exact type-name match always wins. The fallback on the last dotted segment only
            // runs when nothing matches in full.
            if (found.Any())
            {
                // If more than one combine them!
                ServiceInformation service = null;
                // Several entries with the same type are merged into one result. The first one is
                // cloned, so Combine does not change the stored list.
                foreach (var info in found)
                {
                    if (service == null)
                    {
                        // Returns a clone and never the live entry, so callers can change the
                        // result without touching the database.
                        service = (ServiceInformation)info.Clone();
                    }
                    else
                    {
                        service.Combine(info);
                    }
                }
                return service;
            }

            // Compares only the text after the last '.'. For example, "A.B.IFoo" matches "X.IFoo",
            // and "IFoo" matches either one. Names with the same last segment in different
            // namespaces get merged.
            found = AvailableServices.FindAll(si => si.ServiceTypeName.Split('.').Last() == serviceType.Split('.').Last());
            if (found.Any())
            {
                // If more than one combine them!
                ServiceInformation service = null;
                foreach (var info in found)
                {
                    if (service == null)
                    {
                        service = (ServiceInformation)info.Clone();
                    }
                    else
                    {
                        service.Combine(info);
                    }
                }
                return service;
            }

            // Returns null when there is no match at all, not an empty service.
            return null;
        }

        /// <summary>
        /// Sets this machine to be online (for whatever reason)
        /// </summary>
        /// <param name="reason">reason it is being set online</param>
        public void SetOnline(string reason)
        {
            // The reason and the trace line only change on a real transition. A repeated SetOnline
            // keeps the original reason.
            if (!m_online)
            {
                OnlineOfflineReason = reason;
                s_trace.TraceEvent(TraceEventType.Information, 0, "Component " + ComponentType + " on machine " + m_machineInformation.IpAddress+" set ONLINE because \"" + reason + "\"");
            }
            m_online = true;
        }

        /// <summary>
        /// Sets this machine to be offline (for whatever reason)
        /// </summary>
        /// <param name="reason">reason it is being set offline</param>
        public void SetOffline(string reason)
        {
            // Same as SetOnline: calling SetOffline again while offline keeps the first reason and
            // logs nothing.
            if (m_online)
            {
                OnlineOfflineReason = reason;
                s_trace.TraceEvent(TraceEventType.Information, 0, "Component " + ComponentType + " on machine " + m_machineInformation.IpAddress + " set OFFLINE because \"" + reason + "\"");
            }
            // KnowsAboutUs is reset even when the component was already offline.
            m_online = false;

            // When they go offline they're no longer listening on their InformationService
            KnowsAboutUs = null;
        }

        /// <summary>
        /// Prints the machine information to the console with the supplied preamble
        /// </summary>
        /// <param name="preamble">Prefix for the output columns.</param>
        /// <param name="longform">if true show the extra fields on the second line</param>
        /// <param name="justBasicInfo">if true, don't print the indented list of services.</param>
        public void Show(string preamble, bool longform = true, bool justBasicInfo = false)
        {
            // Environment.TickCount is a signed 32-bit value that wraps about every 24.9 days, so
            // the "ago" figure can come out wrong across a wrap. A LastContactTicks of 0 gives the
            // time since boot.
            Console.WriteLine
            (
                $"{preamble}{ComponentType} Last Contact {((Environment.TickCount - LastContactTicks) / 1000)}s ago. " +
                $"Ver:{DiscoveryVersion} Online:{Online}({OnlineOfflineReason}," +
                $" {(KnowsAboutUs.HasValue ? (KnowsAboutUs.Value ? "KnowsAboutUs" : "DoesNotKnowAboutUs") : "MaybeKnowsAboutUs")})" +
                $" Local:{DiscoveredLocally} S/WVer:[{SoftwareVersion}] Took:{TimeTakenToGetInformation}ms (Max:{MaxTimeTakenToGetInformation}ms)"
            );

            if (!justBasicInfo)
            {
                // Throws if AvailableServices was never assigned, unless justBasicInfo is true.
                foreach (var si in AvailableServices)
                {
                    si.Show(preamble + "  ", longform);
                }
            }
        }
    }
}
