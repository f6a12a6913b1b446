using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

using System;
using System.Collections.Generic;

namespace PRIRORA.GraphicsAssignerLib.Functions
{
    /// <summary> Provides shared functions that are created once and reused. </summary>
    public static class CommonTempestFunctionStore
    {
        /// <summary> Regular format display functions, stored by regularity, regular, format and master flag. </summary>
        private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction> regularFormatDisplayFunctions =
            new Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction>();

        /// <summary> Used to lock access to the regular format display function dictionary. </summary>
        private static readonly object regularFormatDisplayLock = new object();

        /// <summary> Static functions that do not use hardware are only created once - these are stored in a dictionary. </summary>
        private static readonly Dictionary<LedColourType, ColourFunction> colourFunctions = new Dictionary<LedColourType, ColourFunction>();

        /// <summary> Used to lock access to the colour function dictionary. </summary>
        private static readonly object colourLock = new object();

        /// <summary> Returns the function ID for a colour function. </summary>
        /// <param name="colour">The <see cref="LedColourType"/> base colour to utilize.</param>
        /// <returns>The function ID.</returns>
        public static FunctionId GetColourFunctionId(LedColourType colour)
        {
            // Looked up and, if absent, created under one lock so concurrent callers for the same
            // colour never both add an entry, since Dictionary is not thread-safe and Add throws
            // on a duplicate key.
            ColourFunction colourFunction;
            lock (colourLock)
            {
                if (!colourFunctions.TryGetValue(colour, out colourFunction))
                {
                    // Regularity Control with zeroes for the remaining numeric arguments, so every
                    // caller asking for one colour receives the same function id.
                    colourFunction = new ColourFunction("Colour." + colour.ToString(), AssignerRegularity.PerConsole, 0, 0, colour);
                    colourFunctions.Add(colour, colourFunction);
                }
            }

            // Read outside the lock because the local already holds the cached instance, which is
            // never removed from the dictionary.
            return colourFunction.Id;
        }

        /// <summary> Returns the function id for a regular format display function. </summary>
        /// <param name="regularity">The <see cref="AssignerRegularity">regularity</see> of the function.</param>
        /// <param name="regular">The regular of the function.</param>
        /// <param name="format">The strip format.</param>
        /// <param name="master">Whether it is a master display function (master active colour and feed on right) or not.</param>
        /// <returns>The function id.</returns>
        public static FunctionId GetRegularFormatDisplayFunction(AssignerRegularity regularity, int regular, string format, bool master)
        {
            RegularFormatDisplayFunction function;
            // Tuple compares its four components by value, so equal arguments find the entry
            // created by an earlier call and get the same id back.
            Tuple<AssignerRegularity, int, string, bool> key = new Tuple<AssignerRegularity, int, string, bool>(regularity, regular, format, master);
            // The check and the add happen under one lock so the same key is never created twice.
            lock (regularFormatDisplayLock)
            {
                if (!regularFormatDisplayFunctions.TryGetValue(key, out function))
                {
                    // The name is built only from format and master, while the cache key also
                    // includes regularity and regular.
                    function = new RegularFormatDisplayFunction("RegularFormatDisplay.." + format + "." + master.ToString(), regularity, regular, 0, format, master);
                    regularFormatDisplayFunctions.Add(key, function);
                }
            }

            return function.Id;
        }
    }
}
