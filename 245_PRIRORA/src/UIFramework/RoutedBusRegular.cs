using System;

namespace UIFramework
{
    /// <summary>
    /// A bus, by its regular, that something is routed to. Two are equal when their regulars are.
    /// </summary>
    public class RoutedBusRegular : IEquatable<RoutedBusRegular>
    {
        public RoutedBusRegular(int regular)
        {
            Regular = regular;
        }

        public int Regular { get; }

        public bool Equals(RoutedBusRegular other)
        {
            return other != null && other.Regular == Regular;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoutedBusRegular);
        }

        public override int GetHashCode()
        {
            return Regular;
        }
    }
}
