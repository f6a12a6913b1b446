/*
 * Extension checks on whether a Result must come with parameter states and whether those states
 * must be free of nulls. DataUndefined needs the states to be present. DataMissing and
 * DataNotComprehensible also need every collection, its States and each single state to be
 * non-null. Every other result accepts null or anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class MenuItemManagerConditionSet
    {
        public static bool RequiresParameterStates(Result r)
        {
            switch (r)
            {
                case Result.DataUndefined:
                case Result.DataMissing:
                case Result.DataNotComprehensible:
                    return true;
                default:
                    return false;
            }
        }

        public static bool RequiresValidParameterStates(Result r)
        {
            switch (r)
            {
                case Result.DataMissing:
                case Result.DataNotComprehensible:
                    return true;
                default:
                    return false;
            }
        }

        public static void ValidateParameterStates(this Result r, IEnumerable<ParameterStateCollection> parameterStates)
        {
            if (parameterStates == null)
            {
                if (RequiresParameterStates(r))
                {
                    throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + r);
                }
            }
            else
            {
                // The sequence is copied once so the checks below do not enumerate it twice;
                // SelectMany runs only after the first test finds no null collection or States,
                // which keeps it from dereferencing null. Example: for DataUndefined a collection
                // holding a null state passes, while DataMissing throws.
                var psArray = parameterStates.ToArray();
                if (RequiresValidParameterStates(r) && (psArray.Any(ps => ps == null || ps.States == null) || psArray.SelectMany(ps => ps.States).Any(p => p == null)))
                {
                    throw new ArgumentException("parameterStates");
                }
            }
        }
    }
}
