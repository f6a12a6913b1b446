/*
 * Keeps an in-memory set of banned IP addresses, each with a machine name, and mirrors it to an
 * XML file in the config directory. The constructor sets the file path, loads any saved list and
 * registers terminal commands, and that order matters because loading reads the path. Every change
 * through Ban or Unban rewrites the whole file from a snapshot. The dictionary itself serves as
 * the lock for all reads and writes. A separate save lock orders the file writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAuthentication
{
	public class BannedClients
	{
		/// <summary>
		/// The instance reached through Instance is created by Lazy, which calls this public
		/// parameterless constructor.
		/// </summary>
		public BannedClients()
		{
			SetBannedClientsFilename("BannedClients");
			LoadBannedClientList();
			AddTerminalCommands();
		}

		private static readonly Lazy<BannedClients> s_lazy = new Lazy<BannedClients>();

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(BannedClients), true);

		/// <summary>
		/// Copies the dictionary under the lock so callers can enumerate it without holding the
		/// lock. The BannedMachineInfo objects are shared with the live dictionary, not duplicated.
		/// </summary>
		public Dictionary<string /* ipAddress*/, BannedMachineInfo> GetCopyOfBannedMachines()
		{
			lock (m_bannedMachines)
			{
				return new Dictionary<string /* ipAddress*/, BannedMachineInfo>(m_bannedMachines);
			}
		}

		public static BannedClients Instance => s_lazy.Value;

		private string m_filename;

		private readonly object m_saveLock = new object();

		private readonly Dictionary<string /* ipAddress*/, BannedMachineInfo> m_bannedMachines = new Dictionary<string /* ipAddress*/, BannedMachineInfo>();
		public class BannedMachineInfo
		{
			public string MachineName { get; set; }
		}

		public bool Banned(string ipAddress)
		{
			lock (m_bannedMachines)
			{
				return m_bannedMachines.ContainsKey(ipAddress);
			}
		}

		/// <summary>
		/// Removing before adding means banning an already banned address replaces its machine name
		/// instead of throwing. The save runs after the list lock is released.
		/// </summary>
		public void Ban(string ipAddress, string machineName)
		{
			lock (m_bannedMachines)
			{
				if (m_bannedMachines.ContainsKey(ipAddress))
				{
					m_bannedMachines.Remove(ipAddress);
				}

				m_bannedMachines.Add(ipAddress, new BannedMachineInfo { MachineName = machineName });
			}

			SaveBannedClientList();
		}

		/// <summary>
		/// Unbanning an address that is not present is harmless but still rewrites the file.
		/// </summary>
		public void Unban(string ipAddress)
		{
			lock (m_bannedMachines)
			{
				if (m_bannedMachines.ContainsKey(ipAddress))
				{
					m_bannedMachines.Remove(ipAddress);
				}
			}
			SaveBannedClientList();
		}

		private string GetBannedClientsFilename()
		{
			return m_filename;
		}

		/// <summary>
		/// For "BannedClients" the path becomes ConfigFileDir + "\BannedClients.xml". Changing it
		/// later only redirects future saves and loads; nothing is reloaded.
		/// </summary>
		public void SetBannedClientsFilename(string newFilename)
		{
			string path = SystemFilePaths.ConfigFileDir;
			m_filename = path + "\\" + newFilename + ".xml";
		}

		/// <summary>
		/// Errors are logged and swallowed unless ProcessUtil.UnhandledExceptionsTerminateProcess
		/// is set, in which case they are rethrown.
		/// </summary>
		private void SaveBannedClientList()
		{
			try
			{
				string bannedClientsFilename = GetBannedClientsFilename();

				lock (m_saveLock)
				{
					// Serializing from a copy keeps the list lock off the file write; the save
					// lock keeps each snapshot together with its write, so the newest snapshot is
					// written last.
					BannedClientsMemento bannedClientsMemento = new BannedClientsMemento(GetCopyOfBannedMachines());

					var ser = new XmlSerializer(typeof(BannedClientsMemento));

					// StreamWriter without append truncates the file, so each save replaces the
					// previous list entirely.
					using (TextWriter writer = new StreamWriter(bannedClientsFilename))
					{
						ser.Serialize(writer, bannedClientsMemento);
						writer.Close();
					}
				}
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to save banned clients because: {0}", e);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}

		/// <summary>
		/// A missing file leaves the list unchanged. Entries are added with Add, so an IP address
		/// already in the dictionary or repeated in the file throws. The catch logs it, and entries
		/// read before it stay loaded.
		/// </summary>
		public void LoadBannedClientList()
		{
			try
			{
				// Create an instance of the XmlSerializer class;
				// specify the type of object to be deserialized.
				string bannedClientsFilename = GetBannedClientsFilename();
				if (File.Exists(bannedClientsFilename))
				{
					var ser = new XmlSerializer(typeof(BannedClientsMemento));

					// A file stream is needed to read the bannedClients XML document.
					BannedClientsMemento bannedClientsMemento;
					using (TextReader reader = new StreamReader(bannedClientsFilename))
					{
						bannedClientsMemento = (BannedClientsMemento)ser.Deserialize(reader);
						reader.Close();
					}

					if (bannedClientsMemento != null)
					{
						foreach (BannedClientsMemento.BannedClientMemento mem in bannedClientsMemento.BannedClients)
						{
							lock (m_bannedMachines)
							{
								// The stored version numbers are not checked; ManchineName maps
								// straight back to MachineName.
								m_bannedMachines.Add(mem.IpAddress, new BannedMachineInfo { MachineName = mem.ManchineName });
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to load banned clients because: {0}", e);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}

		/// <summary>
		/// Flat, serializable form of the list. The outer memento carries version 1 and each entry
		/// carries version 2.
		/// </summary>
		[Serializable]
		public class BannedClientsMemento
		{
			public const int BannedClientsMementoCurrentVerion = 1;

			public BannedClientsMemento(Dictionary<string /* ipAddress */, BannedMachineInfo> bannedMachines)
			{
				MementoVersion = BannedClientsMementoCurrentVerion;
				BannedClients = new List<BannedClientMemento>();

				foreach (KeyValuePair<string, BannedMachineInfo> kvp in bannedMachines)
				{
					BannedClients.Add(new BannedClientMemento { MementoVersion = BannedClientMemento.BannedClientMementoCurrentVerion, IpAddress = kvp.Key, ManchineName = kvp.Value.MachineName});
				}
			}

			/// <summary>
			/// XmlSerializer needs this public parameterless constructor to deserialize.
			/// </summary>
			public BannedClientsMemento()
			{
			}

			public int MementoVersion { get; set; }

			public List<BannedClientMemento> BannedClients { get; set; }

			[Serializable]
			public class BannedClientMemento
			{
				public const int BannedClientMementoCurrentVerion = 2;

				public BannedClientMemento()
				{
				}

				public int MementoVersion { get; set; }

				public string IpAddress { get; set; }

				public string ManchineName { get; set; }
			}
		}

		/// <summary>
		/// Adds a BannedClients level under the shared "Network" level, with Show, Ban and Unban,
		/// where Ban and Unban each take a mandatory ipaddress argument.
		/// </summary>
		private void AddTerminalCommands()
		{
			CmdLevel cmdLevelBase = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");
			CmdLevel banned = new CmdLevel("BannedClients", $"Banned Clients - See who's been banned from connecting.");
			banned.AddCmd(new Cmd("Show", "Show the banned clients.", ShowCmd));
			banned.AddCmd(new Cmd("Ban", "Ban a machine", BanCmd, new MandatoryArgument("ipaddress", "IP Address of machine to Ban")));
			banned.AddCmd(new Cmd("Unban", "Unban a machine", UnbanCmd, new MandatoryArgument("ipaddress", "IP Address of machine to Unban")));
			cmdLevelBase.AddCmd(banned);
		}

		private void UnbanCmd(UserArgumentValues args)
		{
			args.GetValueForArgument("ipaddress", out string ipAddress);
			Unban(ipAddress);
		}

		private void BanCmd(UserArgumentValues args)
		{
			args.GetValueForArgument("ipaddress", out string ipAddress);
			// Terminal bans record the fixed name "Ban from terminal" rather than a real machine
			// name.
			Ban(ipAddress, "Ban from terminal");
		}

		private void ShowCmd()
		{
			lock (m_bannedMachines)
			{
				// The punctuation switches on the count, giving "There are 0 banned machines."
				// versus "There are 3 banned machines:". The lock is held through all console
				// output.
				Console.WriteLine("There are {0} banned machines{1}", m_bannedMachines.Count, (m_bannedMachines.Count == 0) ? "." : ":");
				foreach (KeyValuePair<string, BannedMachineInfo> kvp in m_bannedMachines)
				{
					Console.WriteLine("    {0} Name \"{1}\"", kvp.Key, kvp.Value.MachineName);
				}
			}
		}
	}
}
