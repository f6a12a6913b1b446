/*
 * Checks that a Result arrives with the parameter states it needs. ParameterNotFound,
 * ParameterStateNotEnabled and ReadOnly demand a non-null sequence, and the last two further
 * demand that no collection, no States list and no single state is null. Any other result passes
 * with anything, including null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;


namespace PRIRORA.WelveZo.Implementation
{
    static class ResultExtensions
    {
        public static bool RequiresParameterStates(Result result)
        {
            switch (result)
            {
                case Result.ParameterNotFound:
                case Result.ParameterStateNotEnabled:
                case Result.ReadOnly:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// ParameterNotFound is left out here because it needs states present but tolerates null
        /// entries inside them.
        /// </summary>
        public static bool RequiresCompleteParameterStates(Result result)
        {
            switch (result)
            {
                case Result.ParameterStateNotEnabled:
                case Result.ReadOnly:
                    return true;
            }

            return false;
        }

        public static void ValidateParameterStates(
            this Result result,
            IEnumerable<ParameterStateCollection> parameterStates
        )
        {
            if (parameterStates == null)
            {
                if (RequiresParameterStates(result))
                {
                    throw new ArgumentNullException(nameof(parameterStates),
                        "Parameter states must be provided for result " + result
                    );
                }
            }
            else
            {
                // The sequence is materialised once, so both checks below enumerate the same
                // items.
                var states = parameterStates.ToArray();

                // For example, ReadOnly with a null sequence throws ArgumentNullException, while
                // ParameterNotFound with a collection whose States is null passes.
                if (RequiresCompleteParameterStates(result))
                {
                    if (states.Any(collection => collection == null || collection.States == null)
                        || states.SelectMany(collection => collection.States).Any(state => state == null)
                    )
                    {
                        throw new ArgumentException(nameof(parameterStates));
                    }
                }
            }
        }
    }
}
