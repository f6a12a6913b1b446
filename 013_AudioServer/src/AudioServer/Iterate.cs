/*
 * Defines small immutable generic holders that pair two, three or five values of any types, each
 * value exposed through a read-only property. Every class copies its constructor arguments into
 * readonly fields and offers no setters, so an instance's fields never change after construction.
 * Equals, GetHashCode and ToString all walk the fields in declaration order through
 * EqualityComparer<T>.Default or ToString, so two instances of the same closed generic type are
 * equal exactly when every field is equal. The classes are sealed and never refer to one another.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    /// <summary>
    /// Holds MatrixChan (T0) and DesiredDisplayNum (T1), fixed at construction. Because the fields
    /// are readonly and Equals and GetHashCode depend only on them, an instance keeps the same hash
    /// for its lifetime unless a contained object is itself mutated.
    /// </summary>
    internal sealed class ImageStack<T0, T1>
    {
        /// <summary>
        /// The backing fields are hidden from debugger variable windows, so inspectors show only
        /// the properties that return them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// DebuggerHidden stops the debugger from breaking in or stepping into this constructor.
        /// Arguments are stored as given, with no null or range checks, so null values are accepted
        /// and reach Equals, GetHashCode and ToString.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ImageStack(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 MatrixChan
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 DesiredDisplayNum
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null both for a null argument and for any other type, including
            // ImageStack with different type arguments, so ImageStack<int, string> never equals
            // ImageStack<long, string> even when the numbers match.
            ImageStack<T0, T1> other = value as ImageStack<T0, T1>;
            // Fields are compared in order, and the second is skipped once the first differs.
            // EqualityComparer<T>.Default treats two nulls as equal and uses IEquatable<T> when
            // the type provides it, so (1, "a") equals another (1, "a") built separately.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds the field hashes in the same order as Equals: a class-specific starting
            // constant is multiplied by the fixed multiplier and the first field's hash is added,
            // then the result is multiplied again and the second field's hash is added. Both
            // methods use the same default comparers, so equal instances always get equal hashes;
            // a change to one method needs the same change in the other. Only the first
            // multiply-add sits inside unchecked, and the outer step follows the build's
            // overflow-checking setting.
            return (unchecked(1582038501 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as { MatrixChan = 3, DesiredDisplayNum = abc }, because the
            // doubled braces in the format string become literal braces. A null field is passed as
            // a null argument, which string.Format renders as empty, so a null second value gives
            // { MatrixChan = 3, DesiredDisplayNum =  }. Each value uses its parameterless
            // ToString, so numbers follow the current culture.
            return string.Format(null, "{{ MatrixChan = {0}, DesiredDisplayNum = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Same two-field immutable layout as ImageStack, with the values exposed as curPreviousOutputs
    /// (T0) and matrixNum (T1). An instance never equals an ImageStack holding the same values,
    /// because Equals requires this exact class.
    /// </summary>
    internal sealed class MenuSerializer<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Stores both arguments without validation; either value may be null or default.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public MenuSerializer(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curPreviousOutputs
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 matrixNum
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Returns false for null or for any object that is not this exact closed type, and the
            // sealed modifier rules out subclasses.
            MenuSerializer<T0, T1> other = value as MenuSerializer<T0, T1>;
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from its own constant, so for identical field values the hash usually differs
            // from that of the other pair classes, although Equals already keeps them apart.
            return (unchecked(814135468 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For example, curPreviousOutputs holding "x" and matrixNum holding 2 print as {
            // curPreviousOutputs = x, matrixNum = 2 }.
            return string.Format(null, "{{ curPreviousOutputs = {0}, matrixNum = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs curMatrix (T0) with curSnapshot (T1). If either value is a mutable reference object,
    /// later changes to that object change the Equals and GetHashCode results, so the contents of
    /// an instance already used as a hash key should stay untouched.
    /// </summary>
    internal sealed class ConnectionSettings<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Keeps the references as passed, so both the caller and this instance hold the same
        /// objects.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ConnectionSettings(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curMatrix
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curSnapshot
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ConnectionSettings<T0, T1> other = value as ConnectionSettings<T0, T1>;
            // For reference types that do not override Equals, the default comparer falls back to
            // reference identity, so two distinct objects with identical contents make the
            // instances unequal.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Hash order matches the comparison order in Equals: curMatrix is folded in first,
            // then curSnapshot.
            return (unchecked(1808120591 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null curSnapshot renders as an empty value after the equals sign rather than
            // throwing, because of the null test before ToString.
            return string.Format(null, "{{ curMatrix = {0}, curSnapshot = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs ObjectToWrite (T0) with GainChangeFactor (T1) as one immutable unit with value
    /// equality.
    /// </summary>
    internal sealed class TextFileInvoker<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Accepts any values, including null for a reference-type ObjectToWrite.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public TextFileInvoker(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 ObjectToWrite
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 GainChangeFactor
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            TextFileInvoker<T0, T1> other = value as TextFileInvoker<T0, T1>;
            // If T1 is double or float, the default comparer uses the type's Equals instead of ==,
            // so two NaN GainChangeFactor values count as equal, as do 0.0 and -0.0.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Same two-step fold as the other pair classes, using this class's own starting
            // constant.
            return (unchecked(-120826823 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A double GainChangeFactor of 0.5 prints as 0.5 or 0,5 depending on the current
            // culture, because ToString is called without a format provider.
            return string.Format(null, "{{ ObjectToWrite = {0}, GainChangeFactor = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs parameterControllers (T0) with index (T1); the property named index also appears on
    /// StubQueue, but instances of the two classes never compare equal.
    /// </summary>
    internal sealed class SolutionSite<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Stores both values exactly as given, with no range check on index.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public SolutionSite(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 parameterControllers
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 index
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            SolutionSite<T0, T1> other = value as SolutionSite<T0, T1>;
            // Both fields must match; a null parameterControllers equals only another null
            // parameterControllers.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Field order matters: swapping the two values between instances with T0 and T1 of the
            // same type usually changes the hash even though the values are the same.
            return (unchecked(-96785590 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Output lists parameterControllers first and index second, matching constructor
            // order.
            return string.Format(null, "{{ parameterControllers = {0}, index = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs curSolo (T0) with curFeedSlot (T1). ProjectManager uses the same two property names
    /// around an extra middle value, but the classes are distinct and never compare equal.
    /// </summary>
    internal sealed class DatabaseInvoker<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Values are stored without checks and cannot be replaced later.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public DatabaseInvoker(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curSolo
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curFeedSlot
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DatabaseInvoker<T0, T1> other = value as DatabaseInvoker<T0, T1>;
            // Short-circuits after curSolo when it differs, so curFeedSlot's comparer is reached
            // only when the first values match.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Uses its own starting constant with the same multiplier and the same field order as
            // Equals.
            return (unchecked(-1097489223 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For example, curSolo true and curFeedSlot 4 print as { curSolo = True, curFeedSlot =
            // 4 }, since bool.ToString capitalises its result.
            return string.Format(null, "{{ curSolo = {0}, curFeedSlot = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Three-value holder: curSolo (T0), curInputNumber (T1) and curFeedSlot (T2), stored in the
    /// first three shared field names.
    /// </summary>
    internal sealed class ProjectManager<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;
        /// <summary>
        /// Holds the third value, returned by curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 logCount;

        /// <summary>
        /// Argument order fixes property order: the first argument becomes curSolo, the second
        /// curInputNumber and the third curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ProjectManager(T0 categoryHeader, T1 containerInstance, T2 logCount)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
        }

        public T0 curSolo
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curInputNumber
        {
            get
            {
                return this.containerInstance;
            }
        }

        public T2 curFeedSlot
        {
            get
            {
                return this.logCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ProjectManager<T0, T1, T2> other = value as ProjectManager<T0, T1, T2>;
            // All three fields must be equal, checked left to right, and comparison stops at the
            // first mismatch.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(logCount, other.logCount));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Adds a third multiply-add step for curFeedSlot, so every field affects the result.
            // With all three hashes zero, the result depends only on the starting constant and the
            // multiplier.
            return ((unchecked(1717973450 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(logCount));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For example, values 1, 2 and 3 print as { curSolo = 1, curInputNumber = 2,
            // curFeedSlot = 3 }.
            return string.Format(null, "{{ curSolo = {0}, curInputNumber = {1}, curFeedSlot = {2} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString(), this.logCount == null ? null : this.logCount.ToString() });
        }
    }

    /// <summary>
    /// Pairs formatComponent (T0) with legNum (T1) as an immutable value with field-by-field
    /// equality.
    /// </summary>
    internal sealed class DeviceStack<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Stores the two values unchanged, with no checks.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public DeviceStack(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 formatComponent
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 legNum
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DeviceStack<T0, T1> other = value as DeviceStack<T0, T1>;
            // Returns true only for another DeviceStack with the same type arguments whose
            // formatComponent and legNum both compare equal.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds formatComponent first and legNum second, in the same order as Equals.
            return (unchecked(150754680 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null fields print as empty text after their property names.
            return string.Format(null, "{{ formatComponent = {0}, legNum = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs curFormatter (T0) with curFormatData (T1), both fixed at construction.
    /// </summary>
    internal sealed class FileTable<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Keeps both references as passed, without validation.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public FileTable(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curFormatter
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curFormatData
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            FileTable<T0, T1> other = value as FileTable<T0, T1>;
            // If T1 is an array type, the default comparer compares the array references, so two
            // instances holding separate arrays with identical elements are unequal.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Array or collection fields contribute their reference-based hash, which is
            // consistent with the reference comparison in Equals.
            return (unchecked(1241717157 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // An array field prints as its type name, such as System.Byte[], not its elements,
            // because ToString is not overridden on arrays.
            return string.Format(null, "{{ curFormatter = {0}, curFormatData = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Three-value holder with curRegular (T0), curPath (T1) and curInUse (T2).
    /// </summary>
    internal sealed class NodeSite<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 logCount;

        /// <summary>
        /// Stores all three arguments unchanged, with no null checks.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public NodeSite(T0 categoryHeader, T1 containerInstance, T2 logCount)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
        }

        public T0 curRegular
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curPath
        {
            get
            {
                return this.containerInstance;
            }
        }

        public T2 curInUse
        {
            get
            {
                return this.logCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            NodeSite<T0, T1, T2> other = value as NodeSite<T0, T1, T2>;
            // Three comparisons joined by &&, so a mismatch in curRegular skips the curPath and
            // curInUse checks.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(logCount, other.logCount));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Three multiply-add steps in the field order curRegular, curPath, curInUse.
            return ((unchecked(399922239 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(logCount));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // With values 1, null and true the output is { curRegular = 1, curPath = , curInUse =
            // True }, since a null curPath prints as empty.
            return string.Format(null, "{{ curRegular = {0}, curPath = {1}, curInUse = {2} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString(), this.logCount == null ? null : this.logCount.ToString() });
        }
    }

    /// <summary>
    /// Five-value holder: ForwardingFunctionName (T0), ForwardingFunctionRegular (T1),
    /// ForwardingFunctionRegularity (T2), ForwardedFunctionIDs (T3) and DisplayAs (T4). It is the
    /// widest class here and the only one that uses the versionAvailable and managerList fields.
    /// </summary>
    internal sealed class ReferenceConverter<T0, T1, T2, T3, T4>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 logCount;
        /// <summary>
        /// Holds the fourth value, returned by ForwardedFunctionIDs.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T3 versionAvailable;
        /// <summary>
        /// Holds the fifth value, returned by DisplayAs.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T4 managerList;

        /// <summary>
        /// Argument order maps one-to-one onto the five properties in declaration order; callers
        /// must pass values in that order, because mixing up two arguments of the same type goes
        /// undetected.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ReferenceConverter(T0 categoryHeader, T1 containerInstance, T2 logCount, T3 versionAvailable, T4 managerList)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
            this.versionAvailable = versionAvailable;
            this.managerList = managerList;
        }

        public T0 ForwardingFunctionName
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 ForwardingFunctionRegular
        {
            get
            {
                return this.containerInstance;
            }
        }

        public T2 ForwardingFunctionRegularity
        {
            get
            {
                return this.logCount;
            }
        }

        public T3 ForwardedFunctionIDs
        {
            get
            {
                return this.versionAvailable;
            }
        }

        public T4 DisplayAs
        {
            get
            {
                return this.managerList;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ReferenceConverter<T0, T1, T2, T3, T4> other = value as ReferenceConverter<T0, T1, T2, T3, T4>;
            // All five fields must match, tested in declaration order with short-circuiting. If T3
            // is an array or list, ForwardedFunctionIDs compares by reference, not by element.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(logCount, other.logCount) && System.Collections.Generic.EqualityComparer<T3>.Default.Equals(versionAvailable, other.versionAvailable) && System.Collections.Generic.EqualityComparer<T4>.Default.Equals(managerList, other.managerList));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Chains five multiply-add steps, one per field, in the same order as Equals; equal
            // instances therefore hash alike.
            return ((((unchecked(-543890328 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(logCount)) * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(versionAvailable)) * -1521134295 + System.Collections.Generic.EqualityComparer<T4>.Default.GetHashCode(managerList));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Prints all five properties in declaration order, with null values shown as empty
            // text after their names.
            return string.Format(null, "{{ ForwardingFunctionName = {0}, ForwardingFunctionRegular = {1}, ForwardingFunctionRegularity = {2}, ForwardedFunctionIDs = {3}, DisplayAs = {4} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString(), this.logCount == null ? null : this.logCount.ToString(), this.versionAvailable == null ? null : this.versionAvailable.ToString(), this.managerList == null ? null : this.managerList.ToString() });
        }
    }

    /// <summary>
    /// Pairs slave (T0) with index (T1), stored unchanged.
    /// </summary>
    internal sealed class StubQueue<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// No validation is done, so index may hold any value of T1, including negative numbers.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public StubQueue(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 slave
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 index
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            StubQueue<T0, T1> other = value as StubQueue<T0, T1>;
            // Both slave and index must compare equal; a reference-type slave without an Equals
            // override compares by identity.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Uses this class's own starting constant and folds slave before index.
            return (unchecked(-718961387 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For example, a slave printed as "s1" and index 0 give { slave = s1, index = 0 }.
            return string.Format(null, "{{ slave = {0}, index = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs Format (T0) with Legends (T1) as an immutable value.
    /// </summary>
    internal sealed class IconScope<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Stores both values without checks.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public IconScope(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 Format
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 Legends
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            IconScope<T0, T1> other = value as IconScope<T0, T1>;
            // Equality needs the same closed type and equal Format and Legends values, using the
            // default comparers.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Same fold as Equals: Format is mixed in before Legends.
            return (unchecked(1509996889 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Property names appear in the text exactly as declared, capitalised here unlike most
            // other classes.
            return string.Format(null, "{{ Format = {0}, Legends = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs curTypeInfo (T0) with curListIndex (T1), fixed at construction.
    /// </summary>
    internal sealed class BitmapSerializer<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Values are stored exactly as given.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public BitmapSerializer(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curTypeInfo
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curListIndex
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            BitmapSerializer<T0, T1> other = value as BitmapSerializer<T0, T1>;
            // A null curTypeInfo equals only another null curTypeInfo, and the comparison stops
            // there when they differ.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from this class's own constant, with curTypeInfo folded before curListIndex.
            return (unchecked(-1596570994 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Calls ToString on curTypeInfo, so the output shows whatever text that type produces.
            return string.Format(null, "{{ curTypeInfo = {0}, curListIndex = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }

    /// <summary>
    /// Pairs curIndex (T0) with curBlock (T1), fixed at construction.
    /// </summary>
    internal sealed class AddinAttribute<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 categoryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 containerInstance;

        /// <summary>
        /// Stores both values without validation.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public AddinAttribute(T0 categoryHeader, T1 containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public T0 curIndex
        {
            get
            {
                return this.categoryHeader;
            }
        }

        public T1 curBlock
        {
            get
            {
                return this.containerInstance;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            AddinAttribute<T0, T1> other = value as AddinAttribute<T0, T1>;
            // Both fields must be equal; curBlock is compared only when curIndex matches.
            return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(categoryHeader, other.categoryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(containerInstance, other.containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Hash order matches the comparison order: curIndex first, then curBlock.
            return (unchecked(390405907 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Prints { curIndex = ..., curBlock = ... }, with null values left empty.
            return string.Format(null, "{{ curIndex = {0}, curBlock = {1} }}", new object[] { this.categoryHeader == null ? null : this.categoryHeader.ToString(), this.containerInstance == null ? null : this.containerInstance.ToString() });
        }
    }
}
