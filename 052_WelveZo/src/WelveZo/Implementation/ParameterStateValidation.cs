/*
 * Checks the parameter states supplied with a result. Get, Set and Update need a non-null
 * sequence. Set and Update also reject any null collection, any null States array and any null
 * state inside one. Other results accept anything, including null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;


namespace PRIRORA.WelveZo.Implementation
{
    internal static class ParameterStateValidation
    {
        public static bool RequiresParameterStates(Result result)
        {
            switch (result)
            {
                case Result.Get:
                case Result.Set:
                case Result.Update:
                    return true;

                default:
                    return false;
            }
        }

        public static bool ChecksParameterStates(Result result)
        {
            switch (result)
            {
                case Result.Set:
                case Result.Update:
                    return true;

                default:
                    return false;
            }
        }

        public static void ValidateParameterStates(this Result result, IEnumerable<ParameterStateCollection> parameterStates)
        {
            if (parameterStates == null)
            {
                if (RequiresParameterStates(result))
                {
                    throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + result);
                }

                return;
            }

            // The sequence is turned into an array once, so the checks below do not enumerate the
            // caller's sequence twice.
            ParameterStateCollection[] collections = parameterStates.ToArray();

            // Get skips this check, so a Get may carry null collections or null states.
            if (ChecksParameterStates(result))
            {
                // Check if any of the parameter state collections is null
                //    or if any of the parameter states is null
                if (collections.Any(HasNullStates)
                    || collections.SelectMany(GetStates).Any(IsNullState))
                {
                    throw new ArgumentException("parameterStates");
                }
            }
        }

        static bool HasNullStates(ParameterStateCollection collection)
        {
            return collection == null || collection.States == null;
        }

        static IEnumerable<ParameterData> GetStates(ParameterStateCollection collection)
        {
            // ReSharper disable once PossibleNullReferenceException
            return collection.States.AsEnumerable();
        }

        static bool IsNullState(ParameterData state)
        {
            return state == null;
        }
    }
}
