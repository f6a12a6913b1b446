/*
 * Base class for designers that build control groups, function groups and related functions,
 * sharing static function objects and range helpers. The static constructor creates a read-only
 * LED function and a read-only real function for every LedColourType value, plus one backlit
 * function and three named function ids, and the static properties hand these out. TestPath and
 * DetachWindow produce DiskFactory and AspectSite objects over inclusive device and index ranges.
 * SplitAspect caches one group per size, each filled with the No Function id. TestEmulator runs
 * the four build steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerGroups
{
    public abstract class ServerDesigner
    {
        private static readonly Dictionary<LedColourType, AssignerFunction> ledFunctions;
        private static readonly Dictionary<LedColourType, AssignerFunction> realFunctions;
        private static readonly AssignerFunction backlitFunction;

        /// <summary>
        /// Id named No Function; SplitAspect fills its cached groups with it.
        /// </summary>
        public static readonly NetworkFunctionId wrapperDisposed;

        public static readonly NetworkFunctionId firstName;
        public static readonly NetworkFunctionId filterInitialized;
        private static readonly Dictionary<int, PartitionEventArgs> noFunctionsGroups;
        /// <summary>
        /// Guards every read and write of noFunctionsGroups in SplitAspect.
        /// </summary>
        private static object noFunctionsGroupsLock;
        protected abstract void BuildControlGroups();
        protected abstract void BuildFunctionGroups();

        static ServerDesigner()
        {
            ledFunctions = new Dictionary<LedColourType, AssignerFunction>();
            realFunctions = new Dictionary<LedColourType, AssignerFunction>();
            wrapperDisposed = new NetworkFunctionId("No Function",
                AssignerRegularity.IceIceIce,
                0,
                0);

            firstName = new NetworkFunctionId("LedOn",
                AssignerRegularity.IceIceIce,
                0,
                0);
            
            filterInitialized = new NetworkFunctionId("LedOff",
                AssignerRegularity.IceIceIce,
                0,
                0);

            noFunctionsGroups = new Dictionary<int, PartitionEventArgs>();
            noFunctionsGroupsLock = new object();
            
            // One entry per enumeration value, so both dictionaries cover every defined colour; a
            // lookup throws only for a value outside the enum.
            foreach (LedColourType colour in (LedColourType[])Enum.GetValues(typeof(LedColourType)))
            {
                ledFunctions.Add(colour, new ReadonlyLedAssignerFunction(
                    "Bodge" + colour,
                    AssignerRegularity.IceIceIce,
                    0,
                    0,
                    new LedValueEventArgs(LedStatus.On, colour),
                    null));

                realFunctions.Add(colour, new ReadonlyRealAssignerFunction("Bodge" + colour + "Real",
                    AssignerRegularity.IceIceIce,
                    0,
                    0,
                    DisplayAs.Percent,
                    0.0,
                    0.0,
                    1));

                // Indexes back into the dictionary to configure the real function just added for
                // this colour.
                realFunctions[colour].SetBaseColour(colour, true);
                realFunctions[colour].SetInputValidity(InputValidity.NoVetoIfExclusiveUse);
            }

            backlitFunction = new BacklitFunction();
        }

        protected ServerDesigner()
        {
        }

        protected virtual void BuildSelectionFunctions()
        {
        }

        protected virtual void BuildHelperFunctions()
        {
        }

        private class BacklitFunction : AssignerFunction
        {
            public BacklitFunction()
                : base("BodgeBacklit",
                    AssignerRegularity.IceIceIce,
                    0,
                    0,
                    DisplayAs.OnOff,
                    LedValueEventArgs.Off,
                    InputValidity.NoVetoIfExclusiveUse,
                    OutputValidity.None,
                    DisplayUnits.Bar,
                    LedColourType.Red)
            {
            }

            /// <summary>
            /// Input values are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Returns the shared dictionary itself, so a change made by one caller is seen by every
        /// designer.
        /// </summary>
        public static Dictionary<LedColourType, AssignerFunction> SortPage
        {
            get { return ledFunctions; }
        }

        public static Dictionary<LedColourType, AssignerFunction> DisableActivator
        {
            get { return realFunctions; }
        }

        public static AssignerFunction FindStore
        {
            get { return backlitFunction; }
        }

        /// <summary>
        /// Produces an inclusive index range on one device; with lastIndex null only firstIndex is
        /// produced. Example: firstIndex 2 and lastIndex 5 give a count of 1 + 5 - 2 = 4, so
        /// indices 2 to 5. A lastIndex one below firstIndex gives nothing, and anything lower makes
        /// Enumerable.Range throw. The objects are created lazily, afresh on each enumeration.
        /// </summary>
        protected static IEnumerable<DiskFactory> TestPath(AssignerRegularity regularity, int device, int firstIndex = 0, int? lastIndex = null)
        {
            return Enumerable.Range(firstIndex, 1 + (lastIndex ?? firstIndex) - firstIndex)
                .Select(index => new DiskFactory(regularity, device, index));
        }


        /// <summary>
        /// Missing device bounds default to regularity.Min() and Max(), both inclusive. The int
        /// device argument in the lambda selects the single-device overload. Results are ordered
        /// device by device: devices 1 to 3 with indices 0 to 1 give six items, both of device 1
        /// first.
        /// </summary>
        protected static IEnumerable<DiskFactory> TestPath(AssignerRegularity regularity, int? firstDevice = null, int? lastDevice = null, int firstIndex = 0, int? lastIndex = null)
        {
            int min = firstDevice ?? regularity.Min();
            int max = lastDevice ?? regularity.Max();
            int count = 1 + max - min;
            return Enumerable.Range(min, count).SelectMany(device => ServerDesigner.TestPath(regularity, device, firstIndex, lastIndex));
        }

        /// <summary>
        /// Uses the same inclusive index rule as the single-device TestPath, but produces
        /// AspectSite objects.
        /// </summary>
        protected static IEnumerable<AspectSite> DetachWindow(AssignerRegularity regularity, int device, int firstIndex = 0, int? lastIndex = null)
        {
            return Enumerable.Range(firstIndex, 1 + (lastIndex ?? firstIndex) - firstIndex)
                .Select(index => new AspectSite(regularity, device, index));
        }


        /// <summary>
        /// Uses the same device defaults, overload choice and ordering as the multi-device
        /// TestPath.
        /// </summary>
        protected static IEnumerable<AspectSite> DetachWindow(AssignerRegularity regularity, int? firstDevice = null, int? lastDevice = null, int firstIndex = 0, int? lastIndex = null)
        {
            int min = firstDevice ?? regularity.Min();
            int max = lastDevice ?? regularity.Max();
            int count = 1 + max - min;
            return Enumerable.Range(min, count).SelectMany(device => ServerDesigner.DetachWindow(regularity, device, firstIndex, lastIndex));
        }


        /// <summary>
        /// Returns one shared group per count. On the first request for a count, it creates the
        /// group and passes wrapperDisposed to NavigateStream count times. Later calls with the
        /// same count return that same instance. A count of zero or below gives a group with no
        /// such calls, still cached under that key.
        /// </summary>
        protected static PartitionEventArgs SplitAspect(int count)
        {
            PartitionEventArgs group;
            lock (noFunctionsGroupsLock)
            {
                if (!noFunctionsGroups.TryGetValue(count, out group))
                {
                    group = new PartitionEventArgs("NoFunctionsGroup" + count, AssignerRegularity.IceIceIce, 0, 0);
                    for (int i = 0; i < count; i++)
                    {
                        group.NavigateStream(wrapperDisposed);
                    }

                    noFunctionsGroups.Add(count, group);
                }
            }

            return group;
        }
        /// <summary>
        /// Subclasses must supply the control and function group steps; the helper and selection
        /// steps do nothing unless overridden.
        /// </summary>
        public void TestEmulator()
        {
            BuildHelperFunctions();
            BuildControlGroups();
            BuildFunctionGroups();
            BuildSelectionFunctions();
        }
    }
}
