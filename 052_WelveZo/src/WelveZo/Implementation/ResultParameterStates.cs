/*
 * Checks parameter state collections against an operation Result. Success, Failure and
 * UnexpectedException require a collection, while any other result accepts null and skips every
 * check. Failure and UnexpectedException also reject a null collection entry, a null States list
 * or a null individual state, and Success tolerates all of these.
 */
namespace PRIRORA.WelveZo.Implementation {
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class ResultParameterStates {
        public static bool RequiresParameterStates(Result result)
            => result == Result.Success || result == Result.Failure || result == Result.UnexpectedException;

        public static bool RequiresNonNullStates(Result result)
            => result == Result.Failure || result == Result.UnexpectedException;

        public static void ValidateParameterStates(this Result result, IEnumerable<ParameterStateCollection> parameterStates) {
            if (parameterStates == null) {
                if (RequiresParameterStates(result))
                    throw new ArgumentNullException(nameof(parameterStates), "Parameter states must be provided for result " + result);
                else
                    return;
            }

            ParameterStateCollection[] states = parameterStates.ToArray();

            // Ensure no state collection has null parameter states collection
            if (RequiresNonNullStates(result)) {
                // The per-collection null checks short-circuit before SelectMany runs, so it never
                // enumerates a null States. For example, Failure with [null] throws, while Success
                // with [null] passes.
                if (states.Any(j => j == null || j.States == null) || states.SelectMany(j => j.States).Any(j => j == null))
                    throw new ArgumentException(nameof(parameterStates));
            }
        }
    }
}
