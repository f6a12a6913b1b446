/*
 * Checks that parameter states come with a result as it requires: Success, Opened and Closed need
 * a non-null sequence, and Opened and Closed also need each collection, its States and every state
 * in it to be non-null; other results pass with any input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
    static class ResultExtensions
    {
        public static bool ExpectsParameterStates(Result source) => source == Result.Success || source == Result.Opened || source == Result.Closed;
        public static bool ExpectsCompleteParameterStates(Result source) => source == Result.Opened || source == Result.Closed;

     	public static void ValidateParameterStates(this Result source, IEnumerable<ParameterStateCollection> parameterStates)
		{
			if (parameterStates == null)
			{
				if (ExpectsParameterStates(source))
				{
					throw new ArgumentNullException(nameof(parameterStates), "Parameter states must be provided for result " + source);
				}
			}
			else
			{
                // Copying to an array lets the states be walked twice without enumerating the
                // source sequence again.
                var states = parameterStates.ToArray();
				if (ExpectsCompleteParameterStates(source) && (states.Any(c => c == null || c.States == null) || states.SelectMany(c => c.States).Any(s => s == null)))
				{
					throw new ArgumentException(nameof(parameterStates));
				}
			}
		}
    }
}
