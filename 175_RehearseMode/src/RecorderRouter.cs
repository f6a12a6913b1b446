/*
 * Makes and removes routing-engine routes through recorders. RoutePath finds a path's sub-domains
 * whose names contain Record, picks the Send and Return ones and pairs their components by
 * position. For each pair it takes the next recorder pair from a shared enumerator and routes send
 * to recorder and recorder back to return. A static handler, attached once, unmakes a recorder's
 * routes when its event fires, and UnmakeAllRoutes does the same for every hosted recorder,
 * logging errors rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.EventArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal sealed class RecorderRouter
	{
		/// <summary>
		/// This enumerator is shared across all RoutePath calls and each MakeRoute consumes one
		/// element, so the number of pairs it yields caps how many component routes can be made in
		/// total.
		/// </summary>
		private readonly IEnumerator<VectorStackPaneSite> pairs;

		static RecorderRouter()
		{
			// The static constructor runs once, before any instance is created or static member
			// used, so the handler is attached exactly once.
			DirectoryEventArgsPaneSite.userDataAvailable += OnRecorderOutOfUse;
		}

		public RecorderRouter(IEnumerator<VectorStackPaneSite> pairs) { this.pairs = pairs; }

		private static void OnRecorderOutOfUse(object sender, ActionEditorPaneSite e)
		{
			try
			{
				Rehearsal.Log.TraceEvent(TraceEventType.Information, 0, "Handling Recorder gone out of use.");
				UnmakeRoutesOfRecorder(e.RebuildNode);
			}
			catch (Exception ex)
			{
				Rehearsal.Log.TraceEvent(TraceEventType.Error, 0, "Error handling recorder going out of use: {0}.", ex.Message);
			}
		}

		public bool RoutePath(Domain path)
		{
			Rehearsal.Log.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\").", path);
			var subDomains = Rehearsal.Domains.GetSubDomains(path.Address);
			var recordDomains = subDomains.Where(IsRecord).ToArray();
			if (recordDomains.Length == 0)
			{
				return true;
			}
			// The as cast keeps only Io domains, so a first Send domain that is not an Io gives
			// null and the path is skipped.
			var sendIo = recordDomains.
				FirstOrDefault(IsSend) as Io;
			if (sendIo == null)
			{
				// Log that the path isn't a recorder path.
				Rehearsal.Log.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\") Skipping because path has no record send.", path);
				return true;
			}
			var returnIo = recordDomains.
				FirstOrDefault(IsReturn) as Io;
			if (returnIo == null)
			{
				// Log that the path isn't a recorder path.
				Rehearsal.Log.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\") Skipping because path has no record return.", path);
				return true;
			}
			// Otherwise, attempt to make routes.
			if (!MakeRoutes(sendIo.Address, returnIo.Address))
			{
				Rehearsal.Log.TraceEvent(TraceEventType.Information, 0, "RoutePath(\"{0}\") Failed to make routes from \"{1}\" and to \"{2}\".", path, sendIo, returnIo);
				// False can only come from MakeRoute finding the recorder pairs used up.
				return false;
			}
			return true;
		}

		private bool MakeRoutes(Address send, Address ret)
		{
			var sendAddresses = Rehearsal.Domains.
				GetSubDomains(send).
				Select(SendAddress).ToArray();
			if (sendAddresses.Length == 0)
			{
				return true;
			}
			var returnAddresses = Rehearsal.Domains.GetSubDomains(ret).
				Select(ReturnAddress).ToArray();
			if (returnAddresses.Length == 0)
			{
				return true;
			}
			// Sends and returns are paired by position, so the counts must match; for example, 2
			// send components against 3 return components throw rather than leaving one unpaired.
			if (sendAddresses.Length != returnAddresses.Length)
				throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
			// All stops at the first false, so once the pairs enumerator is exhausted no later
			// component pairs are attempted.
			return sendAddresses.Zip(returnAddresses, MakePair).
				All(MakeRoute);
		}

		private bool MakeRoute(VectorStackPaneSite pair)
		{
			if (!pairs.MoveNext()) return false;
			var next = pairs.Current;
			// Two routes are made in one call, with outputs[i] routed to inputs[i]: the send
			// component's output to the recorder's input, and the recorder's output to the return
			// component's input.
			var outputs = new[] { pair.Output, next.Input };
			var inputs = new[] { next.Output, pair.Input };
			try
			{
				var errors = Rehearsal.RouteMaker.ChangeMethod(outputs, inputs, default(HostID), Layers.Configuration);
				// DomainNotFound results are ignored; any other result is logged alongside its
				// route.
				if (errors.Any(IsRouteError))
				{
					if (Rehearsal.Log.Switch.ShouldTrace(TraceEventType.Error))
					{
						var message = new StringBuilder();
						for (var i = 0; i < errors.Length; i++)
						{
							message.AppendLine(string.Format("{0} -> {1}: {2}", Rehearsal.Domains.Lookup(outputs[i]), Rehearsal.Domains.Lookup(inputs[i]), errors[i]));
						}
						Rehearsal.Log.TraceEvent(TraceEventType.Error, 0, "Encountered errors making routing send and return: " + message);
					}
				}
			}
			catch (Exception ex)
			{
				Rehearsal.Log.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
			}
			// Routing errors and exceptions are only logged, so the recorder pair still counts as
			// used and true is returned.
			return true;
		}

		public void UnmakeAllRoutes()
		{
			// Unmake all routes
			foreach (var errors in DirectoryEventArgsPaneSite.DisconnectServer
										.Where(HasHost)
										.Select(UnmakeRoutesOfRecorder)
										.Where(HasErrors))
			{
				Rehearsal.Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UnmakeAllRoutes: Encountered errors while unmaking routes to/from recorder: {0}.", Utils.PaneTokenPaneSite.DetachMenu(errors, false));
			}
		}

		private static RoutingEngine.SymbolFactoryPaneSite[] UnmakeRoutesOfRecorder(EmulatorFactoryPaneSite recorder)
		{
			Rehearsal.Log.TraceEvent(TraceEventType.Information, 0, "UnmakeRoutesOfRecorder({0})", recorder);
			var subHost = recorder.CleanTextFile;
			// A recorder without a CleanTextFile is not unmade and yields a single Unknown result
			// in place of the route maker's results.
			return subHost != null ? Rehearsal.RouteMaker.Exit(Rehearsal.LocalAddress.HostID, subHost.Address) : new[] { RoutingEngine.SymbolFactoryPaneSite.Unknown };
		}

		private static bool IsRecord(Domain domain) { return domain.Name.Contains("Record"); }

		private static bool IsSend(Domain domain) { return domain.Name.Contains("Send"); }

		private static bool IsReturn(Domain domain) { return domain.Name.Contains("Return"); }

		private static Address SendAddress(Domain domain) { return domain.Address; }

		private static Address ReturnAddress(Domain domain) { return domain.Address; }

		private static VectorStackPaneSite MakePair(Address output, Address input) { return new VectorStackPaneSite { Output = output, Input = input }; }

		private static bool IsRouteError(RoutingEngine.SymbolFactoryPaneSite error) { return error != RoutingEngine.SymbolFactoryPaneSite.DomainNotFound; }

		private static bool HasHost(EmulatorFactoryPaneSite recorder) { return recorder.DisableNode != HostID.Unknown; }

		private static bool HasErrors(RoutingEngine.SymbolFactoryPaneSite[] errors) { return errors.Any(IsUnmakeError); }

		private static bool IsUnmakeError(RoutingEngine.SymbolFactoryPaneSite error) { return error != RoutingEngine.SymbolFactoryPaneSite.DomainNotFound; }
	}
}
