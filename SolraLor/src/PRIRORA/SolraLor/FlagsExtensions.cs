namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Flag tests on the library's flag enums: true when every bit of the given flag is set.
    /// </summary>
    public static class FlagsExtensions
    {
        public static bool HasBitFlag(this DecoratedStringFlags flags, DecoratedStringFlags flag)
        {
            return (flags & flag) == flag;
        }

        public static bool HasBitFlag(this Layers layers, Layers layer)
        {
            return (layers & layer) == layer;
        }

        public static bool HasBitFlag(this Signals signals, Signals signal)
        {
            return (signals & signal) == signal;
        }

        public static bool HasBitFlag(this SignalFlows signalFlows, SignalFlows signalFlow)
        {
            return (signalFlows & signalFlow) == signalFlow;
        }

        public static Signals IntersectionWith(this Signals signals, Signals other)
        {
            return signals & other;
        }
    }
}
