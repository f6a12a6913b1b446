using System;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Feature for working with CMM.
	/// </summary>
	internal sealed class ProcessFactoryConditionSet : ResourceTableConditionSet
	{
		/// <summary>
		/// The name under which the CMM client connects.
		/// </summary>
		private const string ClientName =
			"TempestDante NIC config";

		/// <summary>
		/// Initialises a new instance of the <see cref="ProcessFactoryConditionSet"/> class.
		/// </summary>
		/// <param name="environment">The DAPI environment.</param>
		public ProcessFactoryConditionSet(PRIRORA.DanteDotNet.DapiEnvironment environment)
			: base(environment, clientName: ClientName)
		{
		}

		/// <summary>
		/// Configures the CMM Manager from verified settings specified within <paramref name="interfaces"/>.
		/// </summary>
		/// <param name="interfaces">The interfaces.</param>
		/// <returns><c>null</c> if the configuration has failed; otherwise, the configured interfaces.</returns>
		public PerNetworkResources<ManagerInterface> GenerateDirectoryAndPublishAssistant(NicsSpecification interfaces)
		{
			if (!EnsureConnected())
			{
				return null;
			}

			try
			{
				// The order of names is the order sent to the manager and also the order of the
				// returned resources.
				var names = interfaces.InConMonManagerOrder.ToArray();
				if (!base.Client.SetActiveInterfaces(names))
				{
					CmmTrace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.", interfaces);
					return null;
				}

				CmmTrace.TraceEvent(TraceEventType.Verbose, 0, "Successfully configured NICs for Dante via CMM client: {0}", interfaces);

				var found = base.Client.AvailableInterfaces;

				// Names not found among available interfaces are dropped silently, so the result
				// can hold fewer entries than were requested.
				return PerNetworkResources<ManagerInterface>.BuildFrom(names.Select(FindNic).WhereNotNull().ToArray());

				ManagerInterface FindNic(string name)
				{
					// Match is an exact, case-sensitive string comparison.
					return found.FirstOrDefault(nic => nic.Name.Equals(name));
				}
			}
			catch (ArgumentException e)
			{
				CmmTrace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", e.Message);
				return null;
			}
			catch (Exception e)
			{
				CmmTrace.TraceEvent(TraceEventType.Critical, 0, "Unexpected exception configuring NICs for Dante via CMM client: {0}", e.Message);
				throw;
			}
		}
	}
}
