/*
 * Checks that the parameter-state collections passed with a Result fit what that Result needs.
 * ValidateParameterStates uses RequiresParameterStates to decide whether a null argument is
 * allowed, and RequiresCompleteParameterStates to decide whether every collection and every state
 * inside it must be non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
	static class ResultExtensions
	{
		/// <summary>
		/// ReportDefault needs states to be present but, unlike the other two, does not need them
		/// to be complete.
		/// </summary>
		public static bool RequiresParameterStates(Result result)
		{
			switch (result)
			{
				case Result.ReportChanged:
				case Result.ReportUnchanged:
				case Result.ReportDefault:
					return true;
				default:
					return false;
			}
		}

		public static bool RequiresCompleteParameterStates(Result result)
		{
			switch (result)
			{
				case Result.ReportChanged:
				case Result.ReportUnchanged:
					return true;
				default:
					return false;
			}
		}

		public static void ValidateParameterStates(this Result result, IEnumerable<ParameterStateCollection> parameterStates)
		{
			// A null argument throws only for ReportChanged, ReportUnchanged or ReportDefault; any
			// other result returns without checks.
			if (parameterStates == null)
			{
				if (RequiresParameterStates(result))
				{
					throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + result);
				}
				return;
			}
			// The input is turned into an array once, so both checks below read the same items.
			var parameterStateCollections = parameterStates.ToArray();
			if (RequiresCompleteParameterStates(result))
			{
				// The || short-circuits, so SelectMany over States only runs once no collection or
				// States is null; for ReportDefault, non-null collections are not inspected.
				if (parameterStateCollections.Any(collection => collection == null || collection.States == null)
					|| parameterStateCollections.SelectMany(collection => collection.States.AsEnumerable()).Any(state => state == null))
				{
					throw new ArgumentException("parameterStates");
				}
			}
		}
	}
}
