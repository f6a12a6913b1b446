/*
 * Builds the "Network" > "ADapters" command tree on the shared interpreter when constructed, with
 * INFO, CHECK and LIST commands. It adds a per-adapter level for each NetAdapterId that has a
 * configuration, and Talberen diagnostics when Talberen adapters exist. INFO and LIST query the
 * adapter configurations each time they run.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
	public class RootCmds
	{
		private readonly NetworkAdapters m_networkAdapters;

		public RootCmds()
		{
			m_networkAdapters = Singleton<NetworkAdapters>.Instance;
            var level = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");

			var networkLevel = new CmdLevel("ADapters", "Network adapter(s)");
			level.AddCmd(networkLevel);

			networkLevel.AddCmd(new Cmd("INFO", "Show all adapters", InfoCmd));
			networkLevel.AddCmd(new Cmd("CHECK", "Force a check for adapter settings changes", CheckCmd));
			networkLevel.AddCmd(new Cmd("LIST", "List network adapter with selected hardware adapter", ListCmd));

			// Per-adapter levels come from the configurations present at construction; an adapter
			// configured later gets no level, though INFO and LIST will still show it.
			foreach (NetAdapterId v in Enum.GetValues(typeof(NetAdapterId)))
			{
				var adapterconfig = m_networkAdapters.GetAdapterConfig(v);
				if (adapterconfig != null)
				{
					new PerAdapterCmds(adapterconfig, networkLevel);
				}
			}

			if (m_networkAdapters.TalberenAdapters != null)
			{
				// Talberen diagnostics are added only when Talberen adapters exist.
				new TalberenLanDiagCmds(networkLevel, m_networkAdapters.TalberenAdapters);
			}
		}

		private void InfoCmd()
		{
			foreach (NetAdapterId v in Enum.GetValues(typeof(NetAdapterId)))
			{
				var adapterconfig = m_networkAdapters.GetAdapterConfig(v);
				if (adapterconfig != null)
				{
					// Prints each configuration's ToString text, skipping roles with no
					// configuration.
					Console.WriteLine(adapterconfig);
				}
			}
		}

		private void CheckCmd()
		{
			// Starts a settings-change check on the shared watcher right away instead of waiting
			// for its own timing.
			Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
		}

		private void ListCmd()
		{
			foreach (NetAdapterId v in Enum.GetValues(typeof(NetAdapterId)))
			{
				var adapterconfig = m_networkAdapters.GetAdapterConfig(v);
				if (adapterconfig != null)
				{
					Console.WriteLine("{0} -> Unique ID: {1}, Connection name: {2}",
						v,
						adapterconfig.UniqueIdentifier,
						adapterconfig.ConnectionName);
				}
			}
		}
	}
}
