using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// A routable paired with one of its legs (zero-based); two instances are equal when both the
    /// routable and the leg are equal.
    /// </summary>
    public sealed class RoutableLeg<TRoutable> : IEquatable<RoutableLeg<TRoutable>>, IDeepCloneable
        where TRoutable : IRoutable
    {
        private readonly TRoutable routable;
        private readonly int leg;

        public RoutableLeg(TRoutable routable, int leg)
        {
            this.routable = routable;
            this.leg = leg;
        }

        public TRoutable Routable
        {
            get { return routable; }
        }

        public int Leg
        {
            get { return leg; }
        }

        public bool Equals(RoutableLeg<TRoutable> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualityComparer<TRoutable>.Default.Equals(Routable, other.Routable) && Leg == other.Leg;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoutableLeg<TRoutable>);
        }

        public override int GetHashCode()
        {
            return (EqualityComparer<TRoutable>.Default.GetHashCode(Routable) * 397) ^ Leg;
        }

        /// <summary>
        /// A new pair sharing the same routable.
        /// </summary>
        public object DeepClone()
        {
            return new RoutableLeg<TRoutable>(Routable, Leg);
        }

        public override string ToString()
        {
            return string.Format("{0} [leg {1}]", Routable, Leg);
        }
    }
}
