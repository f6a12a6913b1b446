/*
 * Decides which operation results must carry parameter states, and checks a supplied set against
 * that rule before Arguments stores it.
 */
namespace PRIRORA.WelveZo.Implementation {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;


    internal static class ResultExtensions {

        /// <summary>
        /// Gets a value indicating whether the specified result requires
        /// parameter states.
        /// </summary>
        public static bool RequiresParameterStates(Result result) {
            // Get, Set and Update need a state collection, and every other result may pass null.
            if ((((result == Result.Get) 
                        || (result == Result.Set)) 
                        || (result == Result.Update))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Identifies the passed in Result code as having Arguments.
        /// </summary>
        public static bool HasArguments(Result result) {
            // Get is left out because its collections are required but their data is not checked,
            // which matches a request that carries no parameter data.
            if (((result == Result.Set) 
                        || (result == Result.Update))) {
                return true;
            }
            return false;
        }


        public static void ValidateParameterStates(this Result result, IEnumerable<ParameterStateCollection> parameterStates) {
            if ((parameterStates == null)) {
                if (RequiresParameterStates(result)) {
                    throw new ArgumentNullException("parameterStates", "Parameter states must be provided for " +
                                     "result " + result);
                }
            }
            else {
                ParameterStateCollection[] states = parameterStates.ToArray();
                if (HasArguments(result)) {
                    // For Set and Update, each collection and its States array must be non-null
                    // and contain no null entry. For example, one collection whose States is
                    // {data, null} throws. Other results accept any non-null sequence without
                    // checking it.
                    if ((states.Any(state => state == null || state.States == null) 
                                || states.SelectMany(state => state.States.AsEnumerable()).Any(data => data == null))) {
                        throw new ArgumentException("parameterStates");
                    }
                }
            }
        }
    }
}
