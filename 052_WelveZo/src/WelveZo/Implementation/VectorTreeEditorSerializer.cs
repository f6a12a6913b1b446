/*
 * Checks that the parameter states passed with an operation Result match that result. Ok,
 * OutOfMemory and UnsupportedModel require a collection. Only OutOfMemory and UnsupportedModel
 * have their entries checked for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class VectorTreeEditorSerializer
    {
        #region Class Methods

        public static bool ChangeProcess(Result result)
        {
            return result == Result.Ok || 
                   result == Result.OutOfMemory || 
                   result == Result.UnsupportedModel;
        }
        public static bool ReplaceBuilder(Result result)
        {
            return result == Result.OutOfMemory || result == Result.UnsupportedModel;
        }

        /// <summary>
        /// For example, Ok with a null entry inside passes, while OutOfMemory with any null States
        /// or null element throws ArgumentException.
        /// </summary>
        public static void PublishSelection(this Result result, IEnumerable<ParameterStateCollection> parameterStates)
        {
            if (parameterStates == null)
            {
                // A null collection is accepted for any result outside the three in ChangeProcess.
                if (ChangeProcess(result))
                    throw new ArgumentNullException(
                        "parameterStates", 
                        "Parameter states must be provided for result " + result); 
                return;
            }

            // The sequence is enumerated even for results whose entries are not checked.
            var states = parameterStates.ToArray();
            if (!ReplaceBuilder(result)) 
                return;
            if (states.Any(ps => ps.States == null)
                || states.SelectMany(ps => ps.States).Any(p => p == null))
                throw new ArgumentException(nameof(parameterStates));
        }
        #endregion
    }

}
