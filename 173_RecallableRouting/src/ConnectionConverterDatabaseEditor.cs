using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace RecallableRouting
{
	/// <summary>
	/// Translates between local console channel addresses and records of type "Local"; records
	/// carry no id or name, so the address cannot be rebuilt from them.
	/// </summary>
	internal class ConnectionConverterDatabaseEditor : XmlFileSettingsDatabaseEditor
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelSourceTranslator");

		private const string LocalType = "Local";

		/// <summary>
		/// Console Module SubHosts the Routing Engine knows how to assign for Console source translation.
		/// </summary>
		private readonly SubHostID[] assignableSubHosts =
		{
			SubHostID.ChannelInput,
			SubHostID.VirtualInput
		};

		public string[] SortStream => new[]
		{
			LocalType
		};

		public ConnectionConverterDatabaseEditor()
		{}

		/// <summary>
		/// Only a local host address on a channel or virtual input that is not redirected gets a
		/// record; every other address yields null.
		/// </summary>
		public RegistryAttributeDatabaseEditor DisconnectStub(Address address)
		{
			// Console Module simply assigns IO only, so in such a case, create a local Console source.
			if (address.HostID.Equals(NetManager.Instance.LocalId) && assignableSubHosts.Contains((SubHostID)address.SubHost) &&
				NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))
			{
				return new RegistryAttributeDatabaseEditor(string.Empty, string.Empty, LocalType);
			}

			return null;
		}

		/// <summary>
		/// Always returns null; an unsupported type is only logged first.
		/// </summary>
		public Address? TestEmulator(RegistryAttributeDatabaseEditor record)
		{
			if (!SortStream.Contains(record.Type))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", record.Type);
			
				return null;
			}

			// everything is fine, remain in default locality.
			return null;
		}
	}
}
