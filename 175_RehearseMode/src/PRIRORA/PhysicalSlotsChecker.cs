/*
 * Connects rehearsal paths to slots and hands out resource entries to them. RehearsalBootstrap
 * passes the imported client and router to RehearsalEnvironment.BatchBuildServer.
 * PhysicalSlotsChecker does all of its work in its constructor. For each regularity it builds a
 * PathId per displayed regular and looks up the Slot at the nested address under the regularity's
 * sub-host. It then gives each record IO pair of that slot the next entry from the shared
 * DeployMenu enumerator through RemoveTeltanex. SlotIOExtensions finds those pairs by matching
 * child domain names, and RecorderIOExtensions builds pairs from recorder inputs and outputs.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics; // For TraceEventType.
using System.Linq;

namespace PRIRORA
{
	namespace RehearseMode
	{
		/// <summary>
		/// With the Shared policy the container builds a single instance, so BatchBuildServer runs
		/// once per container.
		/// </summary>
		[PartCreationPolicy(CreationPolicy.Shared), Export]
		internal class RehearsalBootstrap :
			ServerBootstrapComponent
		{
			[ImportingConstructor]
			RehearsalBootstrap([Import] Client client,
				[Import] Router router
			) {
				global::PRIRORA.RehearseMode
					.RehearsalEnvironment.BatchBuildServer(client,
					router);
			}
		}
		/// <summary>
		/// Connects physical IO to slots for rehearsal.
		/// </summary>
		sealed class PhysicalSlotsChecker : IDisposable {
			readonly Client client;
			/// <summary>
			/// The enumerator is shared by the constructor and
			/// AssignPathComponentsToRehearsalSlots, and it only exists while the constructor runs.
			/// </summary>
			IEnumerator<StoreTreeDirectoryManager>
				resources;

			/// <summary>
			/// Holds every path that was mapped to a slot, so a second AddPath for an equal path
			/// throws.
			/// </summary>
			readonly HashSet<PathId>
				assignedPaths = new HashSet<PathId>();

			public PhysicalSlotsChecker(Client
				client) {
				this.client = client;
				resources = StoreTreeDirectoryManager
					.DeployMenu.GetEnumerator();
				bool exhausted = false;
				// The loop stops at the first regularity that runs out of entries, and later
				// regularities are not configured.
				foreach (var regularity in client.RehearsalPathsSpecifier.Regularities) {
					if (!ConfigurePathsOfRegularity(regularity)) {
						exhausted = true;
						break;
					}
				}
				// Only when every path found an entry are the leftover entries released, by
				// calling RemoveTeltanex with null path and pair.
				if (!exhausted) {
					while (resources.MoveNext()) {
						resources.Current.RemoveTeltanex(null, null);
					}
				}
				// Cleared so the enumerator is not held after construction.
				resources = null;
			}

			bool ConfigurePathsOfRegularity(AssignerRegularity
				regularity) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0,
					"ConfigurePathsOfRegularity {0}.", regularity);
				// The finally block writes the Stop trace even when the sub-host lookup or an
				// assignment throws.
				try
				{
					SubHost subHost = client.RehearsalPathsSpecifier
						.GetSubHostMappedToRegularity(regularity);
					if (subHost == null)
					{
						// This exception is not caught and leaves through the PhysicalSlotsChecker
						// constructor.
						throw new ArgumentException("No sub-host", "regularity");
					}
					Address hostAddress = subHost.Address;
					// All stops at the first path that returns false, so later regulars get no
					// entries, while an empty list of regulars gives true.
					return client
						.RehearsalPathsSpecifier
						.GetDisplayedRegulars(regularity)
						.Select((regular) =>
							new PathId {
								Regularity = regularity,
								Regular = regular,
								Location =
									client.
										AssignerFunctionLocation
							})
						.All((path) =>
							AssignPathComponentsToRehearsalSlots
								(hostAddress, path));
				}
				finally
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0,
						"ConfigurePathsOfRegularity {0}.", regularity);
				}
			}
			bool AssignPathComponentsToRehearsalSlots(Address hostAddress,
				PathId path) {
				// The regular becomes the nested index, so regular 3 gives the nested address 3
				// under the host.
				var address = hostAddress.CreateNested(
					(ushort)path.Regular,
					IoStyle.None);
				var slot =
					RehearsalEnvironment.DetachPackage.GetDomain(address)
					as Slot;
				if (slot == null)
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
						"AssignPathComponentsToRehearsalSlots: {0} maps to no domain.",
						path);
					// A missing domain, or one that is not a Slot, counts as success and the path
					// is not recorded.
					return true;
				}
				else
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
						"AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".",
						path, slot);
				}
				// The path is recorded before its pairs are checked, so a slot without record IO
				// still counts as assigned.
				AddPath(path);
				ImageServiceDirectoryManager[] pairs;
				if ((pairs = SlotIOExtensions.GetRecordIOPairs(slot)) == null)
				{
					return true;
				}
				foreach (ImageServiceDirectoryManager pair in pairs)
				{
					// Each pair uses one entry. A slot with two pairs and one entry left fills the
					// first pair and returns false on the second.
					if (!resources.MoveNext())
					{
						RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
							"AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.",
							path);
						return false;
					}
					resources.Current.RemoveTeltanex
						(path, pair);
				}
				return true;
			}

			void AddPath(PathId
				path) {
				if (assignedPaths.Contains(path)) {
					throw new InvalidOperationException(
						string.Format(
							"{0} has already been added",
							path
						)
					);
				}
				assignedPaths.Add(path);
			}

			/// <summary>
			/// Only Regularity and Regular are compared and Location is ignored, whereas AddPath's
			/// Contains uses PathId equality.
			/// </summary>
			public bool IsAssigned(PathId path) {
				return assignedPaths.Any((assigned) =>
					assigned.Regularity == path.Regularity
					&&
					assigned.Regular == path.Regular
				);
			}

			public void Dispose() {
				Dispose(true);
			} 
			void Dispose(bool
			disposing) {
				// The set is cleared only for the explicit Dispose call.
				if (disposing) {
					assignedPaths.Clear();
				}
			} 
		}
		internal static class RecorderIOExtensions {
			internal const int NestedIndex = 1;
			/// <summary>
			/// Returns null when either the input or the output at the index is missing.
			/// </summary>
			public static ImageServiceDirectoryManager GetIOPair(
				this IProvidesRecorderIO recorder,
				ushort index) {
				Domain input = recorder.GetInput(index);
				if (input == null) {
					return null;
				}
				Domain output = recorder.GetOutput(
					index
				);
				if (output == null) {
					return null;
				}
				return new ImageServiceDirectoryManager
				{
					Input = input.Address,
					Output = output.Address
				};
			}

			public static IEnumerable<ImageServiceDirectoryManager>
				GetIOPairs(
				this IProvidesRecorderIO recorder) {
				// Zip pairs by position and stops at the shorter list, so three inputs and two
				// outputs give two pairs.
				return recorder.Inputs.Zip(recorder.Outputs,
					(input, output) =>
						new ImageServiceDirectoryManager {
							Input = input.Address,
							Output = output.Address
						}
				);
			}

			/// <summary>
			/// Each pair is registered twice: once by its own addresses and once by their nested
			/// addresses at NestedIndex.
			/// </summary>
			public static void RegisterAffinities(this IProvidesRecorderIO recorder,
				IRegistersAffinities affinities) {
				foreach (var pair in
					GetIOPairs(recorder)) {
					affinities.Register(pair.Input, pair.Output);
					affinities.Register(
						pair.Input.CreateNested(NestedIndex, IoStyle
							.None),
						pair.Output.CreateNested(NestedIndex, IoStyle
							.None));
				}
			}
		} internal static class SlotIOExtensions {
			/// <summary>
			/// These tags are matched as case-sensitive substrings of domain names.
			/// </summary>
			const string RecordTag = "Record";

			const string SendTag = "Send";

			const string ReturnTag = "Return";

			/// <summary>
			/// Returns null when the slot has no usable record send and return, or when either side
			/// has no components.
			/// </summary>
			public static ImageServiceDirectoryManager[]
				GetRecordIOPairs(this Slot slot) {

				Io send;
				Io ret;
				if (!GetPathSendAndReturnIO(slot, out send, out ret))
				{
					return null;
				}
				return PairComponents(send, ret);
			} 

			static Domain[] GetChildDomains(this Domain
				domain) { return RehearsalEnvironment.DetachPackage.GetSubDomains(domain.Address, IoStyle
				.None, Signals.None); } 

			static bool GetPathSendAndReturnIO(Slot slot, out Io send, out Io ret) {
				RehearsalEnvironment.Trace.TraceEvent
					(TraceEventType.Verbose, 0,
						"GetPathSendAndReturnIO(\"{0}\").",
						slot);
				send = ret = null;
				// Send and return are taken from the children whose name contains "Record". The
				// first name match must be an Io, or the lookup fails.
				Domain[] recordDomains =
					slot.GetChildDomains().Where((domain) =>
						domain.Name.Contains(
							RecordTag)).ToArray();
				if (recordDomains.Length == 0) {
					return false;
				}
				send = recordDomains.FirstOrDefault((domain) => domain.Name.Contains(
					SendTag)) as Io;
				if (send == null) {
					RehearsalEnvironment.Trace.TraceEvent(
						TraceEventType.Verbose,
						0,
						"GetPathSendAndReturnIO(\"{0}\") path has no record send.",
						slot
					);

					return false;
				}
				ret = recordDomains.FirstOrDefault((domain) => domain.Name.Contains(
					ReturnTag)) as Io;
				if (ret == null) {
					RehearsalEnvironment.Trace.TraceEvent(
						TraceEventType.Verbose,
						0,
						"GetPathSendAndReturnIO(\"{0}\") path has no record return.",
						slot
					);

					return false;
				}
				return true;
			} 
			static ImageServiceDirectoryManager[] PairComponents(Io send,
				Io ret) {
				Address[] sendAddresses =
					send.GetChildDomains().Select((domain) =>
						domain.Address)
						.ToArray();
				// Empty sides return null before the count check, so they never throw.
				if (sendAddresses.Length == 0) {
					return null;
				}
				Address[] returnAddresses =
					ret.GetChildDomains().Select((domain) =>
						domain.Address).ToArray();
				if (returnAddresses.Length == 0) {
					return null;
				}
				// A send side with 2 components and a return side with 3 throws instead of pairing
				// partially.
				if (sendAddresses.Length != returnAddresses.Length) {
					throw new InvalidOperationException(
						string.Format(
							"Mismatched component counts: {0} in send whereas {1} in return.",
							sendAddresses.Length,
							returnAddresses.Length
						)
					);
				}
				// The send address becomes Output and the return address becomes Input, paired by
				// position.
				return sendAddresses.Zip(returnAddresses,
					(sendAddress, returnAddress) =>
						new ImageServiceDirectoryManager
						{
							Output = sendAddress,
							Input = returnAddress
						}).ToArray();
			} 
		}

	}
}
