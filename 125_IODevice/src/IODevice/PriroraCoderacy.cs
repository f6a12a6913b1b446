/*
 * Defines eight sealed generic pair classes and one attribute class. Each pair holds two readonly
 * values set once by its constructor and exposes them through two read-only properties named for
 * their roles. Equals, GetHashCode and ToString all work on both values, so two pairs built from
 * equal values compare equal and hash the same, and can serve as dictionary or set keys. The
 * classes share no state and need no call order beyond construction.
 */
namespace PRIRORA.IODevice {
    /// <summary>
    /// Holds a behaviour and a value; the two type parameters are unconstrained, so either
    /// component may be null or a value type.
    /// </summary>
    internal sealed class BehaviourValuePair<T0, T1> {
        /// <summary>
        /// Both fields are readonly, so a pair never changes after construction. If a component is
        /// a mutable object whose own equality changes, the pair's hash changes with it, and a
        /// dictionary holding the pair as a key can no longer find it.
        /// </summary>
        readonly T0 first;

        readonly T1 second;

        public BehaviourValuePair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 behaviour {
            get {
                return this.first;
            }

        }

        public T1 value {
            get {
                return this.second;
            }

        }

        /// <summary>
        /// The type pattern matches only this exact closed generic type and fails on null, so null
        /// or any other pair class gives false even when the values agree. Inside this method
        /// `value` means the parameter, not the property; the property would need `this.value`.
        /// </summary>
        public override bool Equals(System.Object value)
            => value is BehaviourValuePair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        /// <summary>
        /// Starts from a per-class constant, then folds in each component's hash by multiplying by
        /// -1521134295 and adding. Unchecked lets the multiplication wrap instead of throwing. A
        /// null component contributes 0 from the default comparer, so a pair of two nulls hashes to
        /// a value set only by the constant.
        /// </summary>
        public override int GetHashCode()
            => unchecked(((-1536180484 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        /// <summary>
        /// The doubled braces are escapes and print as single braces. A null component is passed as
        /// null, which string.Format prints as empty text: first "a" and second 3 give "{ behaviour
        /// = a, value = 3 }", and a null first gives "{ behaviour = , value = 3 }".
        /// </summary>
        public override string ToString()
            => string.Format(null, "{{ behaviour = {0}, value = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// An attribute class that can be applied with a single string argument.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute {

        /// <summary>
        /// The argument is not stored, so the attribute exposes nothing that could be read back
        /// from it.
        /// </summary>
        public AssemblyInfoAttribute(string str) {
        }

    }

    /// <summary>
    /// Same pattern as the other pairs, with a factory and its matches; equality, hashing and
    /// formatting follow the same rules.
    /// </summary>
    internal sealed class FactoryMatchesPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public FactoryMatchesPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 factory {
            get {
                return this.first;
            }

        }

        public T1 matches {
            get {
                return this.second;
            }

        }

        public override bool Equals(System.Object value)
            => value is FactoryMatchesPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        /// <summary>
        /// Its starting constant differs from the other classes' constants. Because the Equals type
        /// pattern already rejects other pair types, the constant only affects hash values.
        /// </summary>
        public override int GetHashCode()
            => unchecked(((717197233 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ factory = {0}, matches = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs a string form with an integrity value. Equality uses the default comparer for each
    /// type parameter, so a string component compares by ordinal content, not by reference.
    /// </summary>
    internal sealed class AsStringIntegrityPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public AsStringIntegrityPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 asString {
            get {
                return this.first;
            }

        }

        public T1 integrity {
            get {
                return this.second;
            }

        }

        public override bool Equals(System.Object value)
            => value is AsStringIntegrityPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        public override int GetHashCode()
            => unchecked(((776713950 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ asString = {0}, integrity = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs an IO style with its settings.
    /// </summary>
    internal sealed class IoStyleSettingsPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public IoStyleSettingsPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 ioStyle {
            get {
                return this.first;
            }

        }

        public T1 settings {
            get {
                return this.second;
            }

        }

        /// <summary>
        /// If settings is a collection type whose default comparer uses reference equality, two
        /// pairs with identical contents in separate collection instances compare unequal.
        /// </summary>
        public override bool Equals(System.Object value)
            => value is IoStyleSettingsPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        public override int GetHashCode()
            => unchecked(((-81057672 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ ioStyle = {0}, settings = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs a number with a snapshot under the same equality rules.
    /// </summary>
    internal sealed class NumberSnapshotPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public NumberSnapshotPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 number {
            get {
                return this.first;
            }

        }

        public T1 snapshot {
            get {
                return this.second;
            }

        }

        /// <summary>
        /// For a value-type component, the default comparer uses that type's own Equals.
        /// </summary>
        public override bool Equals(System.Object value)
            => value is NumberSnapshotPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        public override int GetHashCode()
            => unchecked(((-1353085397 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ number = {0}, snapshot = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs a parameter with its value.
    /// </summary>
    internal sealed class ParamValuePair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public ParamValuePair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 param {
            get {
                return this.first;
            }

        }

        /// <summary>
        /// This property shares its name with the Equals parameter below, which hides it inside
        /// that method.
        /// </summary>
        public T1 value {
            get {
                return this.second;
            }

        }

        public override bool Equals(System.Object value)
            => value is ParamValuePair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        public override int GetHashCode()
            => unchecked(((-1382917206 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ param = {0}, value = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs a sub-host id with its channels.
    /// </summary>
    internal sealed class SubHostIdChannelsPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public SubHostIdChannelsPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 subHostId {
            get {
                return this.first;
            }

        }

        public T1 channels {
            get {
                return this.second;
            }

        }

        public override bool Equals(System.Object value)
            => value is SubHostIdChannelsPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        /// <summary>
        /// Hash and Equals stay consistent only while both components keep their own hash and
        /// equality stable.
        /// </summary>
        public override int GetHashCode()
            => unchecked(((-2035438183 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        public override string ToString()
            => string.Format(null, "{{ subHostId = {0}, channels = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

    /// <summary>
    /// Pairs an IO style with its channels. It is a distinct type from IoStyleSettingsPair and
    /// SubHostIdChannelsPair, so equal values in those classes never compare equal to this one.
    /// </summary>
    internal sealed class IoStyleChannelsPair<T0, T1> {
        readonly T0 first;

        readonly T1 second;

        public IoStyleChannelsPair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 ioStyle {
            get {
                return this.first;
            }

        }

        public T1 channels {
            get {
                return this.second;
            }

        }

        public override bool Equals(System.Object value)
            => value is IoStyleChannelsPair<T0, T1> e
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, e.first)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, e.second);

        /// <summary>
        /// Both multiplications use the same multiplier, so the order of the components matters:
        /// swapping first and second usually changes the hash.
        /// </summary>
        public override int GetHashCode()
            => unchecked(((1225158553 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)));

        /// <summary>
        /// Null components print as empty text, as in the other pair classes.
        /// </summary>
        public override string ToString()
            => string.Format(null, "{{ ioStyle = {0}, channels = {1} }}", ((this.first != null) ? this.first.ToString() : null), ((this.second != null) ? this.second.ToString() : null));

    }

}
