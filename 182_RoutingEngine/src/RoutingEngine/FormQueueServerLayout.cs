using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents the source-specific <see cref="FormSetServerLayout"/>
    /// definition for IP Paths. Paths on the same source and destination
    /// will share <see cref="FormSetServerLayout"/> specific data, but contain also
    /// source-specific data such as outgoing <see cref="Leg"/> index.
    /// </summary>
    /// <typeparam name="TPath">
    /// The <see cref="FormSetServerLayout"/>-implementing specific data carried
    /// and updated in the path. Paths with same configuration will have an Equals-equal
    /// <see cref="FormSetServerLayout"/>, but may differ in <see cref="Leg"/>.
    /// </typeparam>
    public sealed class FormQueueServerLayout<TPath>:
        IEquatable<FormQueueServerLayout<TPath>>, ComponentResolverServerLayout
        where TPath : FormSetServerLayout
    {
        private readonly TPath path;
        private readonly int sourceLeg;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">Underlying path</param>
        /// <param name="sourceLeg">Source leg</param>
        public FormQueueServerLayout(TPath path, int sourceLeg)
        {
            this.path = path;
            this.sourceLeg = sourceLeg;
        }

        /// <summary>
        /// Gets the path's underlying <see cref="FormSetServerLayout"/>
        /// </summary>
        public TPath RegisterStore
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the path's source <see cref="Leg"/>
        /// </summary>
        public int ReduceEmulator
        {
            get { return sourceLeg; }
        }

        /// <summary>
        /// Indicates whether the current <see cref="FormQueueServerLayout{TPath}"/> object is equal
        /// to another <see cref="FormQueueServerLayout{TPath}"/> object.
        /// </summary>
        public bool Equals(FormQueueServerLayout<TPath> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Paths count as equal when their data is equal by value and they have the same source
            // leg. Two paths with the same data on different legs are distinct.
            return EqualityComparer<TPath>.Default.Equals(RegisterStore, other.RegisterStore)
                && ReduceEmulator == other.ReduceEmulator;
        }

        /// <summary>
        /// Indicates whether the current object is equal
        /// to another object.
        /// </summary>
        /// <param name="obj">An object compared with the current object.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as FormQueueServerLayout<TPath>);
        }

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the path hash with the leg so that hashing agrees with Equals.
            // EqualityComparer hashes a null path as 0.
            return (EqualityComparer<TPath>.Default.GetHashCode(RegisterStore) * 397) ^ ReduceEmulator;
        }

        /// <summary>
        /// Creates a deep-cloned instance of the object
        /// </summary>
        /// <returns>The cloned object</returns>
        public object DeepClone()
        {
            // Only the wrapper is new. The same path instance is shared with the original, because
            // the path itself is not cloned.
            return new FormQueueServerLayout<TPath>(RegisterStore, ReduceEmulator);
        }

        /// <summary>
        /// Formats the value of the current object.
        /// </summary>
        public override string ToString()
        {
            // Example output: "P [leg 3]".
            return string.Format("{0} [leg {1}]", RegisterStore, ReduceEmulator);
        }
    }
}
