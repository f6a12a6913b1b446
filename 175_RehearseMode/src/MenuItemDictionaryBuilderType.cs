/*
 * Makes and unmakes two routes between a pair of components at the Session layer. Route 0 runs
 * from the second component's Output to the first component's Output. Route 1 runs from the first
 * component's Input to the second component's Input. Each route is matched by index across the
 * source and target arrays. Both operations log failures through the rehearsal trace and return
 * true whatever happens, and Dispose drops the address arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal sealed class MenuItemDictionaryBuilderType : IDisposable
	{
		private const PRIRORA.SolraLor.Layers parentName = PRIRORA.SolraLor.Layers.Session;
		/// <summary>
		/// Failures while making routes follow the Ignore policy.
		/// </summary>
		private static readonly RoutingBehaviour lastSyncObject = new RoutingBehaviour(FailurePolicy.Ignore, true, false);
		private Address[] nextWrapper;

		private Address[] containerSet;

		public MenuItemDictionaryBuilderType(SymbolFactoryBuilderType parentName, SymbolFactoryBuilderType lastSyncObject)
		{
			nextWrapper = new Address[] { lastSyncObject.Output, parentName.Input };
			containerSet = new Address[] { parentName.Output, lastSyncObject.Input };
		}

		public bool ListBookmark()
		{
			try
			{
				var routesSpecifier = 
					new AddressedRoutesSpecifier(nextWrapper, containerSet)
					{
						Layer = parentName,
						Behaviour = lastSyncObject,
					};
				var routesResults = RehearsalEnvironment.RebuildOutline.MakeRoutes(routesSpecifier);
				// Any result other than OK causes the whole result list to be logged.
				if (routesResults.Any(DeleteClient))
				{
					RehearsalEnvironment.Trace.TraceEvent(
							TraceEventType.Error, 0,
							"Encountered errors making send and return routes: {0}", SearchStream(routesResults));
				}
			}
			catch (Exception ex)
			{
				RehearsalEnvironment.Trace.TraceEvent(
						TraceEventType.Error, 0,
				                         "Encountered error: {0}", ex.Message);
			}
			// Returns true even when routes failed or an exception was logged.
			return true;
		}

		public bool ViewConnection()
		{
			try
			{
				Address[] source = this.nextWrapper;
				Address[] target = this.containerSet;
				// Zip pairs source and target by index and is lazy. UnmakeRoutes runs for each
				// pair only when ToArray enumerates the sequence, which happens inside the try, so
				// its exceptions are caught below.
				IEnumerable<Result[]> routesResults = source.Zip(target, DeleteFunction);
				Result[] unmakeResults = routesResults.SelectMany(BuildImage).ToArray(); 
				if (unmakeResults.Any(RegisterReference))
				{
					RehearsalEnvironment.Trace.TraceEvent(
							TraceEventType.Error, 0,
							"Encountered errors unmaking send and return routes: {0}", SearchStream(unmakeResults));
				}
			}
			catch (Exception ex)
			{
				RehearsalEnvironment.Trace.TraceEvent(
						TraceEventType.Error, 0,
				                         "Encountered error: {0}", ex.Message);
			}
			return true;
		}

		/// <summary>
		/// Labels result ix with route pair ix; results beyond the two address arrays are listed
		/// without a label.
		/// </summary>
		private object SearchStream(Result[] parentName)
		{
			// The StringBuilder is returned as an object and becomes text when the trace formats
			// it.
			var errors = new System.Text.StringBuilder();
			for (int ix = 0; ix < parentName.Length; ix++)
				errors.AppendLine(ix < this.nextWrapper.Length && ix < containerSet.Length ? string.Format(
						"{0} -> {1}: {2}",
						RehearsalEnvironment.ReduceBuilder.Lookup(this.nextWrapper[ix]),
						RehearsalEnvironment.ReduceBuilder.Lookup(containerSet[ix]),
						parentName[ix])
						: string.Format("{0}", parentName[ix]));
			return errors;
		}

		public void Dispose()
		{
			// After this both arrays are null. A later ViewConnection call then throws in Zip, and
			// the error is only logged.
			EnableAspect(true);
		}

		private void EnableAspect(bool parentName)
		{
			// Passing false leaves the arrays in place.
			if (parentName)
			{
				nextWrapper = null;
				containerSet = null;
			}
		}

		private static bool DeleteClient(Result parentName)
		{
			return parentName != Result.OK;
		}

		private static Result[] DeleteFunction(Address parentName, Address lastSyncObject)
		{
			return RehearsalEnvironment.RebuildOutline.UnmakeRoutes(parentName, lastSyncObject);
		}

		private static IEnumerable<Result> BuildImage(Result[] parentName)
		{
			return parentName;
		}

		private static bool RegisterReference(Result parentName)
		{
			return parentName != Result.OK;
		}
	}
}
