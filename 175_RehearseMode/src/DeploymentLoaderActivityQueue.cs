/*
 * Hands out rehearsal slots to paths during construction. For every regularity, it builds a PathId
 * for each displayed regular and looks up the slot domain at the sub-host's address nested by that
 * regular. It then gives each send/return port pair of that domain the next slot from the
 * DeleteStub sequence through IncreasePlugin. If the slots run out, the remaining work stops;
 * otherwise each slot left over is given IncreasePlugin(null, null). Paths that mapped to a slot
 * domain are recorded so that ChangeVector can later tell whether a regularity/regular combination
 * was set up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode {

	internal sealed class DeploymentLoaderActivityQueue : IDisposable {

		public DeploymentLoaderActivityQueue(RehearseModeClient rehearseModeClient) {
			PriroraAssert.Assert(rehearseModeClient != null, "rehearseModeClient is null.");
			this.rehearseModeClient = rehearseModeClient;
			// This single enumerator is shared by every AssignPathComponentsToRehearsalSlots call,
			// so slots go out in DeleteStub order, one per port pair, across all regularities.
			slotEnumerator = MenuItemQueueActivityQueue.DeleteStub.GetEnumerator();
			bool initializationStub = false;
			foreach (var regularity in rehearseModeClient.RehearsalPathsSpecifier.Regularities) {
				// A false result means the slots ran out; breaking skips every remaining
				// regularity.
				if (!ConfigurePathsOfRegularity(regularity)) {
					initializationStub = true;
					break;
				}
			}
			// After exhaustion the enumerator has nothing left, so this step only matters on
			// success, where each slot not given a pair is called with IncreasePlugin(null, null).
			if (!initializationStub) {
				while (slotEnumerator.MoveNext())
					slotEnumerator.Current.IncreasePlugin(null, null);
			}
			// The enumerator is used only during construction; clearing it here ends slot
			// assignment.
			slotEnumerator = null;
		}

		/// <summary>
		/// Returns false only when the slots ran out. It throws ArgumentException when no sub-host
		/// maps to the regularity, and the Stop trace in finally runs either way.
		/// </summary>
		private bool ConfigurePathsOfRegularity(AssignerRegularity regularity) {
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			try {
				SubHost subHost = rehearseModeClient.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
				if (subHost == null)
					throw new ArgumentException("No sub-host", "regularity");
				Address address = subHost.Address;
				// All stops at the first false, so the later regulars of this regularity get no
				// PathId and no slots; a regularity with no displayed regulars yields true.
				return rehearseModeClient.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity).
					Select(r => new PathId {
						Regularity = regularity,
						Regular = r,
						Location = rehearseModeClient.AssignerFunctionLocation
					}).All(pathId => AssignPathComponentsToRehearsalSlots(address, pathId));
			}
			finally {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			}
		}

		/// <summary>
		/// Unmapped paths and paths without paired ports return true, so they are skipped rather
		/// than counted as exhaustion; for example, regular 3 is looked up at the sub-host address
		/// nested with sub-address 3.
		/// </summary>
		private bool AssignPathComponentsToRehearsalSlots(Address generatorAddress, PathId pathId) {
			var regularAddress = generatorAddress.CreateNested((ushort) pathId.Regular,
				RoutingAssignerArgs.IoStyle.Static);
			var pathSlotDomain = NetManager.Instance.Domains.GetDomain(regularAddress) as Slot;
			if (pathSlotDomain == null) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
				                                      "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.",
				                                      pathId);
				return true;
			}
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
			                                      "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".",
			                                      pathId, pathSlotDomain);
			// The path is recorded before its ports are checked, so a slot domain that lacks a
			// record send/return pair still makes ChangeVector true for it.
			AddPathId(pathId);
			var pairedIo = pathSlotDomain.FreeCondition();
			if (pairedIo == null)
				return true;
			foreach (var pio in pairedIo) {
				// Running out partway through a path leaves the pairs handed out earlier for this
				// path assigned.
				if (!slotEnumerator.MoveNext()) {
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
					                                      "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.",
					                                      pathId);
					return false;
				}
				slotEnumerator.Current.IncreasePlugin(pathId, pio);
			}
			return true;
		}

		private void AddPathId(PathId pathId) {
			PriroraAssert.Assert(pathId != null, "pathId is null.");
			// A duplicate throws InvalidOperationException, which is not caught here and leaves
			// the constructor.
			if (pathIds.Contains(pathId))
				throw new InvalidOperationException(string.Format("{0} has already been added", pathId));
			pathIds.Add(pathId);
		}

		/// <summary>
		/// Matches on Regularity and Regular only and ignores Location.
		/// </summary>
		public bool ChangeVector(PathId pathId) {
			return pathIds.Any(p => (p.Regularity == pathId.Regularity) && (p.Regular == pathId.Regular));
		}

		#region IDisposable Members

		public void Dispose() {
			Dispose(true /* disposing */);
		}

		/// <summary>
		/// Only the recorded paths are cleared; nothing else held by the instance is released.
		/// </summary>
		private void Dispose(bool disposing) {
			if (disposing)
				pathIds.Clear();
		}

		#endregion

		private readonly RehearseModeClient rehearseModeClient;
		private readonly HashSet<PathId> pathIds = new HashSet<PathId>();
		private readonly IEnumerator<MenuItemQueueActivityQueue> slotEnumerator = null;
	}

}
