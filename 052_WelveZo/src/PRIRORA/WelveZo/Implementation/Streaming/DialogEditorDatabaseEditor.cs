using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    static class DialogEditorDatabaseEditor
    {
        /// <summary>
        /// Determines whether the specified operation result requires parameter states.
        /// </summary>
        /// <param name="outputID"> The operation result. </param>
        public static bool RequiresParameterStates(Operations.Result outputID)
        {
            // InProgress needs states present but, unlike Complete and Rejected, may contain null
            // entries.
            return (outputID == Operations.Result.InProgress) ||
                (outputID == Operations.Result.Complete) ||
                (outputID == Operations.Result.Rejected);
        }

        /// <summary>
        /// Determines whether the parameter states of the specified operation result
        /// must not contain null entries.
        /// </summary>
        /// <param name="outputID"> The operation result. </param>
        public static bool RequiresValidParameterStates(Operations.Result outputID)
        {
            return (outputID == Operations.Result.Complete) ||
                (outputID == Operations.Result.Rejected);
        }

        /// <summary>
        /// Verifies that the parameter states are non-null and consistent with the operation result.
        /// </summary>
        /// <param name="outputID"> The operation result. </param>
        /// <param name="firstLog"> The parameter states. </param>
        public static void VerifyParameterStates(this Operations.Result outputID, IEnumerable<ParameterStateCollection> firstLog)
        {
            // A missing collection is only an error for results that require states; other results
            // accept null.
            if (null == firstLog) {
                if (RequiresParameterStates(outputID)) {

                    throw new ArgumentNullException("parameterStates", 
                        "Parameter states must be provided for result " + outputID);
                }
            }
            else {

                // Materialized once so the sequence is enumerated a single time across both
                // checks.
                var parameterStateArray = firstLog.ToArray();
                if (RequiresValidParameterStates(outputID)) {
                    // The first test guards the second, since SelectMany would fail on a null
                    // States collection.
                    if (parameterStateArray.Any(it => it.States == null) ||
                        parameterStateArray.SelectMany(it => it.States.AsEnumerable()).Any(it => it == null)) 
                    {
                        throw new ArgumentException("parameterStates");
                    }
                }
            }
        }
    }
}
