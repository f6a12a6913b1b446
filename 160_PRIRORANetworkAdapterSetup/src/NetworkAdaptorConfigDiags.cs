/*
 * Registers an "ADapters" command level under the global "Network" level. It always holds INFO and
 * CHECK, and also holds LANLIST and LANSET when the device has no embedded network hardware. The
 * constructor then visits every NetAdapterId value that has a config. Each such config is kept for
 * INFO and gets its own NetworkAdapterDiag sub-level. LANLIST prints the available LAN adapter
 * names with their indices, and LANSET accepts one of those indices and saves the matching name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    /// <summary>
    /// This class provides a set of network configuration diagnostics.
    /// </summary>
    public class NetworkAdaptorConfigDiags
    {
        #region Private Members

        /// <summary>
        /// This list is filled only in the constructor, with the non-null configs in enum order.
        /// INFO prints it, so adapters that appear later are not shown.
        /// </summary>
        private List<AdapterConfig> m_adapterConfigs;

        #endregion // Private Members

        #region #Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkAdaptorConfigDiags()
        {
            m_adapterConfigs = new List<AdapterConfig>();

            NetworkAdapters networkAdapters = Singleton<NetworkAdapters>.Instance;

            CmdLevel global = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");
            var adaptorLevel = new CmdLevel("ADapters", "Set up the network adapter(s)");
            adaptorLevel.AddCmd(new Cmd("INFO", "Show all adapters", InfoCmd));
            adaptorLevel.AddCmd(new Cmd("CHECK", "Force a check for adapter settings changes", CheckCmd));
            // The LAN selection commands are offered only when the device has no embedded network
            // hardware.
            if (ProcessUtil.HasEmbeddedNetworkHardware == false)
            {
                adaptorLevel.AddCmd(new Cmd("LANLIST", "List available LAN adapters.", LanListCmd));
                adaptorLevel.AddCmd(new Cmd("LANSET", "Set the LAN adapter index to use on next boot.", LanSetCmd, new MandatoryArgument("index", "Index of adapter shown in LANLIST")));
            }
            
            global.AddCmd(adaptorLevel);            

            // Enum.GetValues returns the values in the order of their underlying numbers. Adapter
            // ids with no config are skipped and get no sub-level.
            foreach (NetAdapterId adaptor in Enum.GetValues(typeof(NetAdapterId)))
            {
                AdapterConfig config = networkAdapters.GetAdapterConfig(adaptor);
                if (config != null)
                {
                    m_adapterConfigs.Add(config);
                    // add the diagnostic commands
                    new NetworkAdapterDiag(config, adaptorLevel);
                }
            }
        }

        #endregion //#Constructors

        #region Commands

        private void LanSetCmd(UserArgumentValues args)
        {
            int index;
            // The range check runs only if the parse succeeded. For example, with three names,
            // indices 0 to 2 are accepted, while 3 or -1 print "Bad argument!".
            if (args.GetInt32ValueForArgument("index", out index) && index >= 0 && index < Singleton<NetworkAdapters>.Instance.TalberenAdapters.AvailableAdapterNames.Count())
            {
                string name = Singleton<NetworkAdapters>.Instance.TalberenAdapters.AvailableAdapterNames[index];
                Console.WriteLine("Set adapter " + name);                
                // The adapter's name is saved, not its index, so the choice does not depend on the
                // order of the list.
                Singleton<NetworkAdapters>.Instance.TalberenAdapters.SaveCurrentTalberenAdapterName(name);              
            }
            else
            {
                Console.WriteLine("Bad argument!");
            }
        }

        /// <summary>
        /// This command lists the adapters available.
        /// </summary>
        private void LanListCmd()
        {                      
            // The indices printed here are the same ones that LANSET accepts.
            for (int i = 0; i < Singleton<NetworkAdapters>.Instance.TalberenAdapters.AvailableAdapterNames.Count();i++ )
            {
                Console.WriteLine("{0}: {1}", i, Singleton<NetworkAdapters>.Instance.TalberenAdapters.AvailableAdapterNames[i]);
            }
            Console.WriteLine();
            Console.WriteLine("Current detected adapter: {0}", Singleton<NetworkAdapters>.Instance.TalberenAdapters.DetectedAdapterName);
            Console.WriteLine("Current saved adapter: {0}", Singleton<NetworkAdapters>.Instance.TalberenAdapters.CurrentSavedAdapterName);
        }

        /// <summary>
        /// This command lists all adapters detected.
        /// </summary>
        private void InfoCmd()
        {
            foreach (AdapterConfig config in m_adapterConfigs)
            {
                // Each config is printed through its ToString.
                Console.WriteLine(config);
            }
        }

        /// <summary>
        /// This command forces a check for network setting changes 
        /// </summary>
        private void CheckCmd()
        {
            Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
        }

        #endregion //Commands
    }
}
