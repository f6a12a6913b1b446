/*
 * Runs one named session that asks the CMM client to make the specified interfaces active, then
 * maps each requested name onto the client's interface record to build a per-network resource set.
 * A refusal from the client, or an ArgumentException, yields null. Any other exception is logged
 * as critical and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante {
	internal sealed class NicConfigurationSession : BookmarkTreeStubLoader {
		private const string SessionName = "TempestDante NIC config";

		public NicConfigurationSession(PRIRORA.DanteDotNet.Environment environment) : base(environment, SessionName) {}

		public PerNetworkResources<SolteRen.ConMon.ManagerInterface> ConfigureInterfaces(NicsSpecification specification) {
			if(!ListVectorAndTestStream()) { return null; }
			string[] names;
			PerNetworkResources<SolteRen.ConMon.ManagerInterface> result;
			InterfaceLookup lookup;
			try {
				lookup = new InterfaceLookup();
				names = specification.InConMonManagerOrder.ToArray();
				// The names keep the specification's ConMon manager order, and the lookup below
				// walks them in that same order.
				if(!SelectBitmapAndTestStream.SetActiveInterfaces(names)) {
					userDataID.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.", specification);
					result = null;
					return result;
				}
				userDataID.TraceEvent(TraceEventType.Information, 0, "Successfully configured NICs for Dante via CMM client: {0}", specification);
				lookup.interfaces = SelectBitmapAndTestStream.AvailableInterfaces;
				// Available interfaces are read only after SetActiveInterfaces succeeds, and each
				// name is resolved against that list.
				result = PerNetworkResources<SolteRen.ConMon.ManagerInterface>.BuildFrom(Utils.ProcessEventArgsStubLoader.TestStream(names.Select(lookup.Find)).ToArray());
			} catch(ArgumentException ex) {
				userDataID.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", ex.Message);
				result = null;
			} catch(Exception ex) {
				userDataID.TraceEvent(TraceEventType.Critical, 0, "Unexpected exception configuring NICs for Dante via CMM client: {0}", ex.Message);
				throw;
			}
			return result;
		}

		private sealed class InterfaceLookup {
			public List<SolteRen.ConMon.ManagerInterface> interfaces;

			/// <summary>
			/// Duplicate names resolve to the first match, and an unmatched name yields null rather
			/// than throwing.
			/// </summary>
			public SolteRen.ConMon.ManagerInterface Find(string name) {
				NameMatcher matcher;
				matcher = new NameMatcher();
				matcher.lookup = this;
				matcher.name = name;
				return this.interfaces.FirstOrDefault(matcher.Matches);
			}

			private sealed class NameMatcher {
				public InterfaceLookup lookup;

				public string name;

				/// <summary>
				/// string.Equals here is ordinal and case-sensitive, so names differing only in
				/// case count as no match.
				/// </summary>
				public bool Matches(SolteRen.ConMon.ManagerInterface managerInterface) {
					return managerInterface.Name.Equals(name);
				}
			}
		}
	}
}
