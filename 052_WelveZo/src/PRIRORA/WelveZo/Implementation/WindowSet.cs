/*
 * Static checks on Result values, used to validate the parameter states supplied with a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;
namespace PRIRORA.WelveZo.Implementation
{
	internal static class WindowSet
	{
		public static bool BuildMemory(Result result)
		{
			// True for underlying values 1, 2 and 3. The unsigned cast turns zero and negatives
			// into large numbers: for 0, the value 0 - 1 becomes 4294967295, which fails the test.
			if ((uint)(result - 1) <= 2u)
			{
				return true;
			}
			return false;
		}

		public static bool ClonePane(Result result)
		{
			// True only for underlying values 2 and 3.
			if ((uint)(result - 2) <= 1u)
			{
				return true;
			}
			return false;
		}

		public static void LoadActivity(this Result result, IEnumerable<ParameterStateCollection> parameterStateCollections)
		{
			if (parameterStateCollections == null)
			{
				if (BuildMemory(result))
				{
					throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + result);
				}
			}
			else
			{
				ParameterStateCollection[] data = parameterStateCollections.ToArray();
				// For those results, a null States collection, or any null entry inside one, is
				// rejected.
				if (ClonePane(result) && (data.Any((ParameterStateCollection v) => v.States == null) || data.SelectMany((ParameterStateCollection v) => v.States).Any((ParameterData v) => v == null)))
				{
					throw new ArgumentException("parameterStates");
				}
			}
		}
	}
}
