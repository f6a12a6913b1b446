using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Process-wide caches so equal requests share one function instead of creating duplicates;
    /// each dictionary has its own lock.
    /// </summary>
    public static class CommonFunctionStore
    {
        #region Private Fields

        private static readonly object DisplayFunctionsLock = new object();
        private static readonly Dictionary<Tuple<string, LedColourType>, DisplayFunction> DisplayFunctions = new Dictionary<Tuple<string, LedColourType>, DisplayFunction>();
        private static readonly object LegendFunctionsLock = new object();
        private static readonly HashSet<FunctionId> LegendFunctions = new HashSet<FunctionId>();
        private static readonly object IntegerFunctionsLock = new object();
        private static readonly Dictionary<Tuple<int, LedColourType>, ReadonlyIntAssignerFunction> IntegerFunctions = new Dictionary<Tuple<int, LedColourType>, ReadonlyIntAssignerFunction>();
        private static readonly object LedFunctionsLock = new object();
        private static readonly Dictionary<LedColourType, ReadonlyLedAssignerFunction> LedFunctions = new Dictionary<LedColourType, ReadonlyLedAssignerFunction>();

        #endregion

        #region Public Methods

        public static FunctionId GetDisplayFunctionId(string displayString, LedColourType displayColour = LedColourType.No, string altDisplayString = null)
        {
            DisplayFunction displayFunction;
            // The key prefixes the length of displayString, so "AB"+null and "A"+"B" get different keys;
            // the function name uses only displayString.
            var key = new Tuple<string, LedColourType>(((displayString ?? string.Empty).Length + ":" + displayString + (altDisplayString ?? string.Empty)), displayColour);

            // Synchronise access to the dictionary
            lock (DisplayFunctionsLock)
            {

                // Try to get the function if it already exists
                if (!DisplayFunctions.TryGetValue(key, out displayFunction))
                {
                    // Construct a new function
                    displayFunction = new DisplayFunction(
                        "Display." + displayColour.ToString() + "." + displayString,
                        AssignerRegularity.All, 0, 0,
                        displayString, altDisplayString, displayColour);

                    // Add it to the function store
                    DisplayFunctions.Add(key, displayFunction);
                }
            }

            // Read outside the lock; the cached function is not replaced once stored.
            return displayFunction.Id;
        }

        /// <summary>
        /// Functions are keyed only by the built id; with createFunctionIfMissing false the id is
        /// returned without creating or recording a function.
        /// </summary>
        public static FunctionId GetLegendFunctionId(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular, int originalFunctionIndex, AssignerFunctionLocation originalFunctionLocation,
            bool createFunctionIfMissing = true)
        {
            var functionId = new FunctionId("Legend." + originalFunctionLocation + "." + originalFunctionName,
                originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex);

            lock (LegendFunctionsLock)
            {
                // Only create the function if it doesn't already exist
                if (createFunctionIfMissing && LegendFunctions.Add(functionId))
                {
                    // Create the function
                    new LegendFunction(functionId, originalFunctionName, originalFunctionLocation);
                }
            }

            return functionId;
        }

        public static FunctionId GetIntFunctionId(int integerValue, LedColourType displayColour = LedColourType.No)
        {
            ReadonlyIntAssignerFunction intFunction;
            var key = new Tuple<int, LedColourType>(integerValue, displayColour);

            // Synchronise access to the dictionary
            lock (IntegerFunctionsLock)
            {
                // Try to get the function if it already exists
                if (!IntegerFunctions.TryGetValue(key, out intFunction))
                {
                    // Construct a new function
                    intFunction = new ReadonlyIntAssignerFunction(
                        ("Integer." + displayColour + integerValue),
                        AssignerRegularity.All, 0, 0,
                        integerValue, displayColour);

                    // Add it to the function store
                    IntegerFunctions.Add(key, intFunction);
                }
            }

            return intFunction.Id;
        }

        public static FunctionId GetColourLedFunctionId(LedColourType displayColour)
        {
            ReadonlyLedAssignerFunction f;

            // Synchronise access to the dictionary
            lock (LedFunctionsLock)
            {
                // Try to get the function if it already exists
                if (!LedFunctions.TryGetValue(displayColour, out f))
                {
                    // Construct a new function
                    f = new ReadonlyLedAssignerFunction(
                        "LED." + displayColour.ToString(),
                        AssignerRegularity.All, 0, 0,
                        LedStatus.On, new[] { "LED", "LED." + displayColour }, displayColour);

                    // Add it to the function store
                    LedFunctions.Add(displayColour, f);
                }
            }

            return f.Id;
        }

        #endregion
    }
}
