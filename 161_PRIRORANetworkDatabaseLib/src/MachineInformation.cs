using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>
    /// Holds generic information about a machine in the network.
    /// </summary>
    public class MachineInformation
    {
        /// <summary>
        /// Keyed by the component type string, which allows at most one ComponentInformation per
        /// type on each machine.
        /// </summary>
        private readonly Dictionary<string, ComponentInformation> m_components = new Dictionary<string, ComponentInformation>();

        /// <summary>
        /// Creates a new MachineInfomation object for a machine with the supplied IP Address and MachineName
        /// At least one other thing must be called to add information about this machine. For example
        /// FindOrCreateComponentInformation()
        /// </summary>
        /// <param name="ipAddress">ip address of machine</param>
        public MachineInformation(string ipAddress)
        {
            IpAddress = ipAddress;
        }

        /// <summary>
        /// This constructor leaves IpAddress null, because it has no setter.
        /// </summary>
        public MachineInformation()
        {
            UserName = "??";
        }

        /// <summary>
        /// The IpAddress of the machine
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// The Machine Name of the machine
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// The User Name of the machine
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// /// The NetworkGroup of the machine
        /// </summary>
        public string NetworkGroup { get; set; }

        /// <summary>
        /// The NetworkIndex of the machine
        /// </summary>
        public int NetworkIndex { get; set; }

        /// <summary>
        /// Is this machine part of the logical single control surface (not part of any specific LACS tab)
        /// Note that sometimes queries just have to know if its part of the combined control surface being used
        ///  on a per-user-interface basis
        /// </summary>
        public bool PartOfMainControlSurface { get; set; }

        /// <summary>
        /// The MachineRank of the machine
        /// </summary>
        public MachineRank MachineRank { get; set; }

        /// <summary>
        /// Finds or creates some component information for a component on this machine
        /// </summary>
        /// <param name="componentType">enum as a string, e.g. BroadcastTestHarness</param>
        /// <returns>Found or newly created with default values?</returns>
        public ComponentInformation FindOrCreateComponentInformation(string componentType)
        {
            lock (m_components)
            {
                // The lookup and the insert sit under one lock, so two threads cannot both create
                // the same type.
                m_components.TryGetValue(componentType, out var ci);

                if (ci == null)
                {
                    ci = new ComponentInformation(componentType, this);
                    m_components.Add(componentType, ci);
                }
                return ci;
            }
        }


        /// <summary>
        /// Get all the components on this machine
        /// </summary>
        /// <returns>components</returns>
        public IEnumerable<ComponentInformation> GetComponents()
        {
            lock (m_components)
            {
                // Returns a snapshot copy, so callers can enumerate it while other threads add
                // components.
                return m_components.Values.ToList();
            }
        }

        /// <summary>
        /// Asks if it has any components with this name
        /// </summary>
        /// <param name="componentType">component type </param>
        /// <returns>if component of this type exists true, else false</returns>
        public bool HasComponent(string componentType)
        {
            lock (m_components)
            {
                return m_components.ContainsKey(componentType);
            }
        }

        /// <summary>
        /// Does this machine have any active components on it?
        /// </summary>
        /// <returns>true if any components are online</returns>
        public bool AnyOnlineComponents()
        {
            // Iterates under the lock, so a FindOrCreate running at the same moment cannot change
            // the dictionary during the loop. The same applies to the other loops below.
            lock (m_components)
            {
                foreach (var comp in m_components)
                {
                    if (comp.Value.Online)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Does this machine have any inactive components on it?
        /// </summary>
        /// <returns>true if any components are offline</returns>
        public bool AnyOfflineComponents()
        {
            lock (m_components)
            {
                foreach (var comp in m_components)
                {
                    if (!comp.Value.Online)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// For the given service type, get the mach ip addresses of all the machines that have a service of that type
        /// </summary>
        /// <param name="serviceType">The service I'm looking for</param>
        /// <returns>list of service info</returns>
        public IEnumerable<ServiceInformation> GetAllServicesOfType(string serviceType)
        {
            // Returns null, not an empty sequence, when no online component offers the type.
            List<ServiceInformation> found = null;

            lock (m_components)
            {
                foreach (var comp in m_components)
                {
                    if (comp.Value.Online)
                    {
                        var service = comp.Value.GetServiceInformationForServiceType(serviceType);
                        if (service != null)
                        {
                            if (found == null)
                            {
                                found = new List<ServiceInformation>();
                            }

                            // Clones again, on top of the clone made in
                            // GetServiceInformationForServiceType, so each result is independent of
                            // the stored data.
                            found.Add((ServiceInformation) service.Clone());
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Get a service of the required type on this machine. What if there are more than one?
        /// </summary>
        /// <param name="serviceType">type to find</param>
        /// <param name="componentType">component</param>
        /// <returns>found or null</returns>
        public ServiceInformation GetServiceOfTypeForComponent(string serviceType, string componentType)
        {
            lock (m_components)
            {
                if (m_components.TryGetValue(componentType, out var ci))
                {
                    // Offline components never give a service, even if they still have entries.
                    return ci.Online ? ci.GetServiceInformationForServiceType(serviceType) : null;
                }
            }

            return null;
        }

        /// <summary>
        /// Set a given component to be offline for whatever reason
        /// </summary>
        /// <param name="componentType">component type</param>
        /// <param name="reason">reason its being set offline</param>
        public void MarkComponentAsOffline(string componentType, string reason)
        {
            // Unknown types are ignored and nothing is created for them.
            lock (m_components)
            {
                if (m_components.TryGetValue(componentType, out var ci))
                {
                    ci.SetOffline(reason);
                }
            }
        }

        /// <summary>
        /// Print a description to the console
        /// </summary>
        /// <param name="preamble">Prefix for each line</param>
        /// <param name="showOffline">if true show offline components else dont</param>
        /// <param name="showOnline">if true show online components else dont</param>
        /// <param name="longform">Show discovery times in the main line (only works when showComponents is false)</param>
        /// <param name="justBasicInfo"> If true, just shows the machine and component info stuff. Doesn't indent the list of services.</param>
        public void Show(string preamble, bool showOffline, bool showOnline, bool longform, bool justBasicInfo)
        {
            System.Console.WriteLine($"{preamble}User \"{UserName}\" on machine \"{MachineName}\"");
            System.Console.WriteLine($"{preamble}  IP Address: {IpAddress} NetworkGroup: \"{NetworkGroup}\" NetworkIndex: " +
                                     $"{NetworkIndex} MachineRank: {MachineRank} PartOfMainCtrlSurface: {PartOfMainControlSurface}");
            System.Console.WriteLine($"{preamble}  Components:");

            lock (m_components)
            {
                foreach (var comp in m_components)
                {
                    // Passing both flags as false prints the machine header with no components.
                    if ((comp.Value.Online && showOnline) ||
                        (!comp.Value.Online && showOffline))
                    {
                        comp.Value.Show($"{preamble}    ", longform, justBasicInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Asks if 'we' know about a given component
        /// </summary>
        /// <param name="componentType">component type</param>
        /// <returns>true if DoTheyKnowAboutUs, appropriate to the component type</returns>
        public bool? DoTheyKnowAboutUs(string componentType)
        {
            // An unknown component gives false ("does not know"), while a known one can give null
            // ("maybe"). The two are different results.
            lock (m_components)
            {
                return m_components.TryGetValue(componentType, out var ci) ? ci.KnowsAboutUs : false;
            }
        }
    }
}
