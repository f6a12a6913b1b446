/*
 * Caches assigner function objects so that each key yields one shared instance, and hands back
 * only that instance's FunctionId. Each lookup builds a key, then, under that cache's own lock,
 * either finds the stored object or constructs and stores a new one. The separate locks let
 * lookups on different caches run at the same time. Tuple keys compare by their components, so
 * calls with equal arguments reach the same entry.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public static class ImageStream
    {
        private static readonly Dictionary<Tuple<string, LedColourType>, ActivityContext> displayFunctions =
            new Dictionary<Tuple<string, LedColourType>, ActivityContext>();

        private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, ActivityScope> regularFormatFunctions =
            new Dictionary<Tuple<AssignerRegularity, int, string, bool>, ActivityScope>();

        private static readonly HashSet<FunctionId> legendFunctionIds = new HashSet<FunctionId>();
        private static readonly Dictionary<LedColourType, NodeAttribute> colourFunctions =
            new Dictionary<LedColourType, NodeAttribute>();
        private static readonly Object displayLock = new Object();
        private static readonly Object regularFormatLock = new Object();
        private static readonly Object legendLock = new Object();
        private static readonly Object colourLock = new Object();

        public static FunctionId SearchComponent(string name, LedColourType colour = LedColourType.Invalid,
                                                   string suffix = null)
        {
            // The key joins name and suffix before pairing them with colour, so ("ab", null) and
            // ("a", "b") with the same colour share one entry, and a null suffix counts as empty.
            Tuple<string, LedColourType> activePerson = new Tuple<string, LedColourType>(name + (suffix ?? String.Empty), colour);
            ActivityContext activeContext;
            lock (displayLock)
            {
                if (!displayFunctions.TryGetValue(activePerson, out activeContext))
                {
                    activeContext =
                        new ActivityContext(
                            "Display." + colour + "." + name + suffix,
                            AssignerRegularity.Display,
                            0,
                            0,
                            name,
                            suffix,
                            colour);
                    displayFunctions.Add(activePerson, activeContext);
                }
            }
            // Id is read after leaving the lock; a stored object is never replaced, so this read
            // needs no lock.
            return activeContext.Id;
        }

        public static FunctionId UncheckRegistry(string name, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation location, bool createLegend = true)
        {
            // A new FunctionId is built on every call and returned whether or not a legend is
            // made.
            FunctionId newId = new FunctionId("Legend." + location + "." + name, regularity, regular, index);
            lock (legendLock)
            {
                // HashSet.Add returns false for an id already present under FunctionId's equality,
                // so the QueueToken is constructed at most once per such id. With createLegend
                // false nothing is recorded, so a later call with true still creates the token.
                if (createLegend && legendFunctionIds.Add(newId))
                {
                    new QueueToken(newId, name, location);
                }
            }
            return newId;
        }

        public static FunctionId ShowDevice(LedColourType colour)
        {
            NodeAttribute atom;
            lock (colourLock)
            {
                if (!colourFunctions.TryGetValue(colour, out atom))
                {
                    // One NodeAttribute per colour, named "Colour." followed by the colour's text.
                    atom = new NodeAttribute("Colour." + colour, AssignerRegularity.Display, 0, 0, colour);
                    colourFunctions.Add(colour, atom);
                }
            }
            return atom.Id;
        }

        public static FunctionId SaveStub(AssignerRegularity regularity, int regular, string format, bool flag)
        {
            Tuple<AssignerRegularity, int, string, bool> activePerson = new Tuple<AssignerRegularity, int, string, bool>(regularity, regular, format, flag);
            ActivityScope activeContext;
            lock (regularFormatLock)
            {
                if (!regularFormatFunctions.TryGetValue(activePerson, out activeContext))
                {
                    // The name holds only format and flag, so entries that differ only in
                    // regularity or regular get the same name while staying separate cache
                    // entries.
                    activeContext = new ActivityScope("RegularFormatDisplay.." + format + "." + flag, regularity, regular, 0, format, flag);
                    regularFormatFunctions.Add(activePerson, activeContext);
                }
            }
            return activeContext.Id;
        }
    }
}
