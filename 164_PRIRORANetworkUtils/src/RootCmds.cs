/*
 * Builds the top-level network console menu on construction. It finds or creates the "Network"
 * level in the shared interpreter and adds an adapters level. That level has commands to print
 * every adapter config and to force a settings check. LAN adapter selection commands are added
 * only on machines without embedded network hardware. Finally, a per-adapter sub-menu is created
 * for each NetAdapterId that has a config. The handlers read from the NetworkAdapters singleton
 * each time they run, so they see the current list rather than the list at start-up.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    public class RootCmds
    {
        private readonly NetworkAdapters m_networkAdapters;
        public RootCmds()
        {
            // Fetched once here; the handlers below query it afresh on every call.
            m_networkAdapters = Singleton<NetworkAdapters>.Instance;

            var level = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");

            var adaptersLevel = new CmdLevel("ADapters", "Network adapter(s)");
            adaptersLevel.AddCmd(new Cmd("INFO", "Show all adapters", InfoCmd));
            adaptersLevel.AddCmd(new Cmd("CHECK", "Force a check for adapter settings changes", CheckCmd));

            // The LAN selection commands are left out of the menu entirely when embedded network
            // hardware is present.
            if (!ProcessUtil.HasEmbeddedNetworkHardware)
            {
                adaptersLevel.AddCmd(new Cmd("LanLIST", "List available LAN adapters.", LanListCmd));
                adaptersLevel.AddCmd(new Cmd("LanSET", "Set the LAN adapter index to use on next boot.", LanSetCmd, new MandatoryArgument("index", "Index of adapter shown in LANLIST")));
            }

            level.AddCmd(adaptersLevel);

            // Give each available adapter its own set of sub-commands
            foreach (NetAdapterId idone in Enum.GetValues(typeof (NetAdapterId)))
            {
                // IDs without a config are skipped. The PerAdapterCmds instance is not kept, since
                // its constructor has already registered the commands.
                var adapter = m_networkAdapters.GetAdapterConfig(idone);
                if (adapter != null)
                    new PerAdapterCmds(adapter, adaptersLevel);
            }
        }

        /// <summary>
        /// Accepts only an index within the current list; for example, with three names only 0 to 2
        /// are valid. Anything else, including an argument not returned as an integer, prints "Bad
        /// argument!" and saves nothing.
        /// </summary>
        private void LanSetCmd(UserArgumentValues args)
        {
            int index;
            if (args.GetInt32ValueForArgument("index", out index)
                && index >= 0
                && index < m_networkAdapters.TalberenAdapters.AvailableAdapterNames.Count())
            {
                var name = m_networkAdapters.TalberenAdapters.AvailableAdapterNames[index];
                Console.WriteLine("Set adapter " + name);
                m_networkAdapters.TalberenAdapters.SaveCurrentTalberenAdapterName(name);
            }
            else
            {
                Console.WriteLine("Bad argument!");
            }
        }

        /// <summary>
        /// Prints "index: name" for each LAN adapter, using the same indices that LanSET accepts.
        /// The detected and saved names are shown only when the list is not empty.
        /// </summary>
        private void LanListCmd()
        {
            var size = m_networkAdapters.TalberenAdapters.AvailableAdapterNames.Count();
            for (var cnt = 0; cnt < size; cnt++)
            {
                Console.WriteLine("{0}: {1}", cnt, m_networkAdapters.TalberenAdapters.AvailableAdapterNames[cnt]);
            }
            if (size > 0)
            {
                Console.WriteLine();
                Console.WriteLine("Current detected adapter: {0}", m_networkAdapters.TalberenAdapters.DetectedAdapterName);
                Console.WriteLine("Current saved adapter: {0}", m_networkAdapters.TalberenAdapters.CurrentSavedAdapterName);
            }
        }

        private void InfoCmd()
        {
            // Walks every NetAdapterId and prints each existing config through its ToString.
            foreach (NetAdapterId idone in Enum.GetValues(typeof (NetAdapterId)))
            {
                var adapter = m_networkAdapters.GetAdapterConfig(idone);
                if (adapter != null)
                    Console.WriteLine(adapter);
            }
        }

        private void CheckCmd()
        {
            // Delegates to the shared SettingsChangeWatcher, so the check runs on demand from the
            // console.
            Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
        }
    }
}
