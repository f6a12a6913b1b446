namespace PRIRORA.GraphicsAssignerLib.Functions
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Creates and caches commonly used functions.
    /// </summary>
    public static class CommonFunctionStore
    {
        /// <summary>
        /// Keeps track of the created display functions.
        /// </summary>
        private static readonly Dictionary<Tuple<string, LedColourType>, DisplayFunction> displayFunctions =
            new Dictionary<Tuple<string, LedColourType>, DisplayFunction>();

        /// <summary>
        /// Keeps track of the created regular format display functions.
        /// </summary>
        private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction> regularFormatFunctions =
            new Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction>();

        /// <summary>
        /// Keeps track of the created legend functions.
        /// </summary>
        private static readonly HashSet<FunctionId> legendFunctions = new HashSet<FunctionId>();

        /// <summary>
        /// A set of display functions coloured with frequently used colours.
        /// </summary>
        private static readonly Dictionary<LedColourType, ColourFunction> colourFunctions =
            new Dictionary<LedColourType, ColourFunction>();

        /// <summary>
        /// Keeps track of the created int functions.
        /// </summary>
        private static readonly Dictionary<Tuple<int, LedColourType>, ReadonlyIntAssignerFunction> intFunctions =
            new Dictionary<Tuple<int, LedColourType>, ReadonlyIntAssignerFunction>();

        /// <summary>
        /// Objects to synchronise access to the cache variables.
        /// </summary>
        private static readonly object displayLock = new object();

        private static readonly object regularFormatLock = new object();

        private static readonly object legendLock = new object();

        private static readonly object colourLock = new object();

        private static readonly object intLock = new object();

        /// <summary>
        /// Get a <see cref="DisplayFunction"/> .
        /// </summary>
        /// <param name="displayString">
        /// The display string.
        /// </param>
        /// <param name="displayColour">
        /// The display colour.
        /// </param>
        /// <param name="altDisplayString">Alternate string to display</param>
        /// <returns>
        /// The <see cref="FunctionId"/>.
        /// </returns>
        public static FunctionId GetDisplayFunctionId(string displayString, LedColourType displayColour = LedColourType.NotSet, string altDisplayString = null)
        {
            DisplayFunction function;

            // The key prefixes the length of displayString, so different splits of the same text,
            // such as "AB" with "C" and "A" with "BC", get different keys.
            var key = new Tuple<string, LedColourType>((displayString ?? string.Empty).Length + ":" + displayString + (altDisplayString ?? string.Empty), displayColour);

            lock (displayLock)
            {
                if (!displayFunctions.TryGetValue(key, out function))
                {
                    // The function name holds the colour, the main string and any alternate
                    // string, so two alternate strings of one main string get different ids.
                    function = new DisplayFunction(
                        "Display." + displayColour + "." + displayString + (altDisplayString == null ? string.Empty : "|" + altDisplayString),
                        AssignerRegularity.PerScreen,
                        0,
                        0,
                        displayString,
                        altDisplayString,
                        displayColour);
                    displayFunctions.Add(key, function);
                }
            }

            return function.Id;
        }

        /// <summary>
        /// Get the <see cref="FunctionId"/> for the legend function for original function
        /// /regularity/regular/index/location.
        /// </summary>
        /// <param name="originalFunctionName">
        /// The original function name.
        /// </param>
        /// <param name="originalFunctionRegularity">
        /// The original function regularity.
        /// </param>
        /// <param name="originalFunctionRegular">
        /// The original function regular.
        /// </param>
        /// <param name="originalFunctionIndex">
        /// The original function index.
        /// </param>
        /// <param name="originalFunctionLocation">
        /// The original function location.
        /// </param>
        /// <param name="createFunctionIfMissing">
        /// If set to <c>true</c> the function is created when missing.
        /// </param>
        /// <returns>
        /// The display function <see cref="FunctionId"/>.
        /// </returns>
        public static FunctionId GetLegendFunctionId(
            string originalFunctionName, 
            AssignerRegularity originalFunctionRegularity, 
            int originalFunctionRegular, 
            int originalFunctionIndex, 
            AssignerFunctionLocation originalFunctionLocation,
            bool createFunctionIfMissing = true)
        {
            var legendFunctionId = new FunctionId(
                "Legend." + originalFunctionLocation + "." + originalFunctionName, 
                originalFunctionRegularity, 
                originalFunctionRegular, 
                originalFunctionIndex);

            lock (legendLock)
            {
                // Add returns false for an id already present, so each legend function is built
                // only once; with creation off, the id is returned even if no such function
                // exists.
                if (createFunctionIfMissing && legendFunctions.Add(legendFunctionId))
                {
                    // The created object is not kept here; only its id is recorded in the set.
                    new LegendFunction(legendFunctionId, originalFunctionName, originalFunctionLocation);
                }
            }

            return legendFunctionId;
        }

        /// <summary>
        /// Get a <see cref="ColourFunction"/> .
        /// </summary>
        /// <param name="colour">
        /// The colour.
        /// </param>
        /// <returns>
        /// The <see cref="FunctionId"/>.
        /// </returns>
        public static FunctionId GetColourFunctionId(LedColourType colour)
        {
            ColourFunction function;

            lock (colourLock)
            {
                if (!colourFunctions.TryGetValue(colour, out function))
                {
                    function = new ColourFunction("Colour." + colour, AssignerRegularity.PerScreen, 0, 0, colour);
                    colourFunctions.Add(colour, function);
                }
            }

            return function.Id;
        }

        /// <summary>
        /// Returns the id of a cached regular format display function, creating it on first request
        /// for each regularity, regular, format and master combination.
        /// </summary>
        public static FunctionId GetRegularFormatDisplayFunction(AssignerRegularity regularity, int regular, string format, bool master)
        {
            RegularFormatDisplayFunction function;

            var key = new Tuple<AssignerRegularity, int, string, bool>(regularity, regular, format, master);

            lock (regularFormatLock)
            {
                if (!regularFormatFunctions.TryGetValue(key, out function))
                {
                    // The name leaves out regularity and regular, which are passed as separate
                    // arguments instead.
                    function = new RegularFormatDisplayFunction(
                        "RegularFormatDisplay.." + format + "." + master.ToString(),
                        regularity,
                        regular,
                        0,
                        format,
                        master);
                    regularFormatFunctions.Add(key, function);
                }
            }

            return function.Id;
        }

        /// <summary>
        /// Get the <see cref="FunctionId"/> for the int function
        /// /regularity/regular/index/location.
        /// </summary>
        /// <param name="integerValue">
        /// The integer value.
        /// </param>
        /// <param name="displayColour">
        /// The display colour.
        /// </param>
        /// <returns>
        /// The display function <see cref="FunctionId"/>.
        /// </returns>
        public static FunctionId GetIntFunctionId(
            int integerValue,
            LedColourType displayColour = LedColourType.NotSet)
        {
            ReadonlyIntAssignerFunction function;

            var key = new Tuple<int, LedColourType>(integerValue, displayColour);

            lock (intLock)
            {
                if (!intFunctions.TryGetValue(key, out function))
                {
                    // The name joins colour and value with no separator, e.g. a colour name
                    // followed by 12 reads as that name plus "12".
                    function = new ReadonlyIntAssignerFunction(
                        "Integer." + displayColour + integerValue, 
                        AssignerRegularity.PerScreen, 
                        0, 
                        0,
                        integerValue,
                        displayColour);
                    intFunctions.Add(key, function);
                }
            }

            return function.Id;
        }
    }
}
