#pragma warning disable CC0001
#pragma warning disable CC0002
#pragma warning disable CC0003
#pragma warning disable CC0004
#pragma warning disable CC0007
#pragma warning disable CC0008
#pragma warning disable CC0009
#pragma warning disable CC0010
#pragma warning disable CC0011
#pragma warning disable CC0012
#pragma warning disable CC0013
#pragma warning disable CC0015
#pragma warning disable CC0016
#pragma warning disable CC0017
#pragma warning disable CC0018
#pragma warning disable CC0019
#pragma warning disable CC0020
#pragma warning disable CC0021
#pragma warning disable CC0022
#pragma warning disable CC0023
#pragma warning disable CC0024
#pragma warning disable CC0025
#pragma warning disable CC0026
#pragma warning disable CC0027
#pragma warning disable CC0028
#pragma warning disable CC0029
#pragma warning disable CC0030
#pragma warning disable CC0031
#pragma warning disable CC0032
#pragma warning disable CC0033
#pragma warning disable CC0034
#pragma warning disable CC0035
#pragma warning disable CC0036
#pragma warning disable CC0037
#pragma warning disable CC0038
#pragma warning disable CC0039
#pragma warning disable CC0040
#pragma warning disable CC0041
#pragma warning disable CC0042
#pragma warning disable CC0043
#pragma warning disable CC0044
#pragma warning disable CC0045
#pragma warning disable CC0046
#pragma warning disable CC0047
#pragma warning disable CC0048
#pragma warning disable CC0049
#pragma warning disable CC0050
#pragma warning disable CC0051
#pragma warning disable CC0052
#pragma warning disable CC0053
#pragma warning disable CC0054
#pragma warning disable CC0055
#pragma warning disable CC0056
#pragma warning disable CC0057
#pragma warning disable CC0058
#pragma warning disable CC0059
#pragma warning disable CC0060
#pragma warning disable CC0061
#pragma warning disable CC0062
#pragma warning disable CC0063
#pragma warning disable CC0064
#pragma warning disable CC0065
#pragma warning disable CC0066
#pragma warning disable CC0067
#pragma warning disable CC0068
#pragma warning disable CC0069
#pragma warning disable CC0070
#pragma warning disable CC0071
#pragma warning disable CC0072
#pragma warning disable CC0073
#pragma warning disable CC0074
#pragma warning disable CC0075
#pragma warning disable CC0076
#pragma warning disable CC0077
#pragma warning disable CC0078
#pragma warning disable CC0079
#pragma warning disable CC0080
#pragma warning disable CC0081
#pragma warning disable CC0082
#pragma warning disable CC0083
#pragma warning disable CC0084
#pragma warning disable CC0085
#pragma warning disable CC0086
#pragma warning disable CC0087
#pragma warning disable CC0088
#pragma warning disable CC0089
#pragma warning disable IDE0001
#pragma warning disable IDE0002
#pragma warning disable IDE0003
#pragma warning disable IDE0004
#pragma warning disable IDE0005
#pragma warning disable IDE0006
#pragma warning disable IDE0007
#pragma warning disable IDE0008
#pragma warning disable IDE0009
#pragma warning disable IDE0010
#pragma warning disable IDE0011
#pragma warning disable IDE0016
#pragma warning disable IDE0017
#pragma warning disable IDE0018
#pragma warning disable IDE0019
#pragma warning disable IDE0020
#pragma warning disable IDE0021
#pragma warning disable IDE0022
#pragma warning disable IDE0024
#pragma warning disable IDE0025
#pragma warning disable IDE0026
#pragma warning disable IDE0027
#pragma warning disable IDE0028
#pragma warning disable IDE0029
#pragma warning disable IDE0030
#pragma warning disable IDE0031
#pragma warning disable IDE0032
#pragma warning disable IDE0033
#pragma warning disable IDE0034
#pragma warning disable IDE0035
#pragma warning disable IDE0036
#pragma warning disable IDE0037
#pragma warning disable IDE0038
#pragma warning disable IDE0039
#pragma warning disable IDE0040
#pragma warning disable IDE0041
#pragma warning disable IDE0042
#pragma warning disable IDE0043
#pragma warning disable IDE0044
#pragma warning disable IDE0045
#pragma warning disable IDE0046
#pragma warning disable IDE0047
#pragma warning disable IDE0048
#pragma warning disable IDE0049
#pragma warning disable IDE0050
#pragma warning disable IDE0051
#pragma warning disable IDE0052
#pragma warning disable IDE0053
#pragma warning disable IDE0054
#pragma warning disable IDE0055
#pragma warning disable IDE0056
#pragma warning disable IDE0057
#pragma warning disable IDE0058
#pragma warning disable IDE0059
#pragma warning disable IDE0060
#pragma warning disable IDE0061
#pragma warning disable IDE0063
#pragma warning disable IDE0064
#pragma warning disable IDE0065
#pragma warning disable IDE0066
#pragma warning disable IDE0067
#pragma warning disable IDE0068
#pragma warning disable IDE0069
#pragma warning disable IDE0070
#pragma warning disable IDE0071
#pragma warning disable IDE0072
#pragma warning disable IDE0073
#pragma warning disable IDE0074
#pragma warning disable IDE0075
#pragma warning disable IDE0077
#pragma warning disable IDE0078
#pragma warning disable IDE0079
#pragma warning disable IDE0080
#pragma warning disable IDE0081
#pragma warning disable IDE0082
#pragma warning disable IDE0083
#pragma warning disable IDE0084
#pragma warning disable IDE0090
#pragma warning disable IDE1001
#pragma warning disable IDE1002
#pragma warning disable IDE1003
#pragma warning disable IDE1004
#pragma warning disable IDE1005
#pragma warning disable IDE1006
#pragma warning disable IDE1500
#pragma warning disable IDE1501
#pragma warning disable IDE1502
#pragma warning disable IDE1503
#pragma warning disable IDE1504
#pragma warning disable IDE1505
#pragma warning disable IDE1506
#pragma warning disable IDE1507
#pragma warning disable IDE1508
#pragma warning disable IDE1509
#pragma warning disable IDE1510
#pragma warning disable IDE2000
#pragma warning disable IDE2001
#pragma warning disable IDE2002
#pragma warning disable IDE2003
#pragma warning disable IDE2004
#pragma warning disable IDE2005
#pragma warning disable IDE2006
#pragma warning disable IDE2007
#pragma warning disable IDE2008
#pragma warning disable IDE2009
#pragma warning disable IDE2100
#pragma warning disable RCS0003
#pragma warning disable RCS0011
#pragma warning disable RCS0012
#pragma warning disable RCS0013
#pragma warning disable RCS0014
#pragma warning disable RCS0015
#pragma warning disable RCS0016
#pragma warning disable RCS0018
#pragma warning disable RCS0019
#pragma warning disable RCS0020
#pragma warning disable RCS0022
#pragma warning disable RCS0023
#pragma warning disable RCS0024
#pragma warning disable RCS0025
#pragma warning disable RCS0026
#pragma warning disable RCS0027
#pragma warning disable RCS0028
#pragma warning disable RCS0029
#pragma warning disable RCS0030
#pragma warning disable RCS0031
#pragma warning disable RCS0032
#pragma warning disable RCS0033
#pragma warning disable RCS0034
#pragma warning disable RCS0035
#pragma warning disable RCS0036
#pragma warning disable RCS0038
#pragma warning disable RCS0039
#pragma warning disable RCS0041
#pragma warning disable RCS0043
#pragma warning disable RCS0044
#pragma warning disable RCS0040
#pragma warning disable RCS0045
#pragma warning disable RCS0046
#pragma warning disable RCS0048
#pragma warning disable RCS0047
#pragma warning disable RCS0049
#pragma warning disable RCS0050
#pragma warning disable RCS0051
#pragma warning disable RCS0052
#pragma warning disable RCS0053
#pragma warning disable RCS0054
#pragma warning disable RCS0055
#pragma warning disable RCS0056
#pragma warning disable RCS0057
#pragma warning disable RCS0058
#pragma warning disable RCS0059
#pragma warning disable RCS0060
#pragma warning disable RCS0061
#pragma warning disable RCS0063
#pragma warning disable RCS0064
#pragma warning disable RCS0065
#pragma warning disable RCS0066
#pragma warning disable RCS0068
#pragma warning disable RCS0070
#pragma warning disable RCS0071
#pragma warning disable RCS0072
#pragma warning disable RCS0073
#pragma warning disable RCS0074
#pragma warning disable RCS0075
#pragma warning disable RCS0076
#pragma warning disable RCS0077
#pragma warning disable RCS0078
#pragma warning disable RCS0079
#pragma warning disable RCS0080
#pragma warning disable RCS0081
#pragma warning disable RCS0082
#pragma warning disable RCS0083
#pragma warning disable RCS0084
#pragma warning disable RCS0085
#pragma warning disable RCS0086
#pragma warning disable RCS0087
#pragma warning disable RCS0088
#pragma warning disable RCS0090
#pragma warning disable RCS0091
#pragma warning disable RCS0092
#pragma warning disable RCS0093
#pragma warning disable RCS0094
#pragma warning disable RCS0095
#pragma warning disable RCS0096
#pragma warning disable RCS0098
#pragma warning disable RCS0100
#pragma warning disable RCS0101
#pragma warning disable RCS1001
#pragma warning disable RCS1002
#pragma warning disable RCS1003
#pragma warning disable RCS1004
#pragma warning disable RCS1005
#pragma warning disable RCS5001
#pragma warning disable RCS5002
#pragma warning disable RCS5003
#pragma warning disable RCS5004
#pragma warning disable RCS5005
#pragma warning disable RCS5007
#pragma warning disable RCS5008
#pragma warning disable RCS5009
#pragma warning disable RCS5010
#pragma warning disable RCS5011
#pragma warning disable RCS5012
#pragma warning disable RCS5013
#pragma warning disable RCS5014
#pragma warning disable RCS5015
#pragma warning disable RCS5016
#pragma warning disable RCS5017
#pragma warning disable RCS5018
#pragma warning disable RCS2000
#pragma warning disable RCS2001
#pragma warning disable RCS2002
#pragma warning disable RCS2003
#pragma warning disable RCS2004
#pragma warning disable RCS2005
#pragma warning disable RCS2006
#pragma warning disable RCS2007
#pragma warning disable RCS6100
#pragma warning disable RCS6101
#pragma warning disable RCS6102
#pragma warning disable RCS6103
#pragma warning disable RCS6400
#pragma warning disable RCS6401
#pragma warning disable RCS8800
#nullable disable


namespace AudioServer
{
    #region structs
    /// <summary>
    /// Holds a pair whose first value is read back through MatrixChan and whose second is read
    /// through DesiredDisplayNum. No member changes either value after construction, so an instance
    /// can serve as a dictionary or set key as long as the stored values keep their own equality
    /// stable.
    /// </summary>
    internal sealed class DirectorySettings<T0, T1>
    {
        /// <summary>
        /// Holds the first value, and is hidden from debugger variable windows so that only the
        /// MatrixChan property shows it and the same value is not listed twice while inspecting an
        /// instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the second value, shown only through DesiredDisplayNum; because it is readonly and
        /// set only in the constructor, every later Equals, GetHashCode and ToString call sees the
        /// same value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Copies both arguments exactly as given, with no null check or validation, so a null
        /// reference or a default value is stored and later compared and printed like any other
        /// value; DebuggerHidden keeps the debugger from stepping into these trivial assignments.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public DirectorySettings(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        /// <summary>
        /// The mapping from field to property is by position: the first constructor argument always
        /// comes back as MatrixChan and the second as DesiredDisplayNum, whatever the parameter
        /// names suggest.
        /// </summary>
        public T0 MatrixChan { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 DesiredDisplayNum { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// Returns false for null and for any object that is not this exact closed generic type, so
        /// a DirectorySettings&lt;int, string&gt; never equals a DirectorySettings&lt;long,
        /// string&gt; even when the numbers match. The default comparers treat two null fields as
        /// equal and call IEquatable&lt;T&gt; when the type implements it, otherwise object.Equals.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is DirectorySettings<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Combines the field hashes as (seed × M + h0) × M + h1, where M is -1521134295 and the
        /// seed is this class's own constant. Order matters: for h0 = a and h1 = b, swapping the
        /// values shifts the sum by (a − b) × (M − 1), so (1, 2) and (2, 1) differ by 1 − M before
        /// wrapping. The unchecked block lets the seed product and the first addition wrap around
        /// instead of throwing.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(1582038501 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Builds text such as "{ MatrixChan = 3, DesiredDisplayNum = abc }" from 3 and "abc"; the
        /// doubled braces in the format string come out as single literal braces. A null field is
        /// passed as a null argument, which string.Format prints as nothing, so (3, null) gives "{
        /// MatrixChan = 3, DesiredDisplayNum =  }".
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ MatrixChan = {0}, DesiredDisplayNum = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through curPreviousOutputs with one read through matrixNum, using the
    /// same build-once, compare-by-value pattern as DirectorySettings; the lower-case property
    /// names are what ToString prints, letter for letter.
    /// </summary>
    internal sealed class EmulatorCollection<T0, T1>
    {
        /// <summary>
        /// Holds the value behind curPreviousOutputs. If T0 is a mutable reference type, only the
        /// reference is fixed, so changes made later to the referenced object show up in Equals,
        /// GetHashCode and ToString.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind matrixNum and is written nowhere but the constructor.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores the arguments in order: the first becomes curPreviousOutputs and the second
        /// matrixNum. When T0 and T1 are the same type, a call site that swaps them still compiles,
        /// so argument order has to be checked by hand.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public EmulatorCollection(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 curPreviousOutputs { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 matrixNum { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// Two instances are equal only when both fields match pairwise under
        /// EqualityComparer&lt;T&gt;.Default; a field of a reference type that does not override
        /// Equals is therefore compared by reference, not by contents.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is EmulatorCollection<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Uses the same combining scheme as the other pair holders but starts from this class's
        /// own seed. Any change to Equals must be mirrored here so that instances that compare
        /// equal still return equal hashes.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(814135468 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Prints curPreviousOutputs first and then matrixNum, in field order; each value's text
        /// comes from its own parameterless ToString, so a value whose type does not override
        /// ToString shows only its type name.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curPreviousOutputs = {0}, matrixNum = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Holds a pair read back through curMatrix and curSnapshot, with value equality based on both
    /// members.
    /// </summary>
    internal sealed class ReferenceContext<T0, T1>
    {
        /// <summary>
        /// Holds the value behind curMatrix, fixed at construction.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind curSnapshot, fixed at construction.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Accepts default(T0) and default(T1) without complaint; an instance built from two
        /// defaults is valid and equals any other instance of the same closed type built from two
        /// defaults.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ReferenceContext(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 curMatrix { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 curSnapshot { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// The type pattern rejects null before any field is read, so Equals(null) returns false
        /// instead of throwing; because the class is sealed, no derived type can pass the test and
        /// bring extra state.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ReferenceContext<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// With both field hashes zero, for example when both values are null (the default comparer
        /// hashes null to 0), the formula reduces to seed × M × M. Every all-null instance of this
        /// closed type therefore shares one hash, which matches Equals treating them as equal.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(1808120591 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Renders null fields as empty text after the equals sign, so output alone cannot tell a
        /// null value apart from a value whose ToString returns an empty string.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curMatrix = {0}, curSnapshot = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Groups four values read back through Name, Legends, Section1 and Section2; it is the widest
    /// holder here alongside DiskDesigner, and all four members count toward equality.
    /// </summary>
    internal sealed class WindowOptions<T0, T1, T2, T3>
    {
        /// <summary>
        /// Holds the value behind Name.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind Legends.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Holds the value behind Section1.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 userDataMap;
        /// <summary>
        /// Holds the value behind Section2.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T3 parentPath;
        /// <summary>
        /// Takes the four values in the order Name, Legends, Section1, Section2; there are no
        /// overloads or optional parameters, so every instance is created with all four values
        /// supplied at once.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public WindowOptions(T0 lockCache, T1 lastLog, T2 userDataMap, T3 parentPath)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
            this.parentPath = parentPath;
        }
        /// <summary>
        /// Each getter returns its field directly, so reading a property never copies or transforms
        /// the stored value.
        /// </summary>
        public T0 Name { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 Legends { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        public T2 Section1 { [System.Diagnostics.DebuggerHidden]get => userDataMap; }
        public T3 Section2 { [System.Diagnostics.DebuggerHidden]get => parentPath; }
        /// <summary>
        /// Compares the four fields from left to right joined by &amp;&amp;, so checking stops at
        /// the first mismatch and the Equals of later fields is not called once an earlier pair
        /// differs.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is WindowOptions<T0, T1, T2, T3> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(userDataMap, d.userDataMap) && System.Collections.Generic.EqualityComparer<T3>.Default.Equals(parentPath, d.parentPath);
        /// <summary>
        /// Extends the pair scheme to four terms: (((seed × M + h0) × M + h1) × M + h2) × M + h3.
        /// The hash of Name is multiplied by M three more times and that of Section2 by none, so
        /// moving a value from Section1 to Section2 changes the result.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (((unchecked(-481326444 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(userDataMap)) * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(parentPath));
        /// <summary>
        /// Lists Name, Legends, Section1 and Section2 in that order, with the four values taken
        /// from the fields in constructor order.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ Name = {0}, Legends = {1}, Section1 = {2}, Section2 = {3} }}", new object[4] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null, this.userDataMap != null ? this.userDataMap.ToString() : null, this.parentPath != null ? this.parentPath.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through ObjectToWrite with one read through GainChangeFactor; both
    /// members take part in equality and hashing.
    /// </summary>
    internal sealed class LineSet<T0, T1>
    {
        /// <summary>
        /// Holds the value behind ObjectToWrite.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind GainChangeFactor.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores ObjectToWrite first and GainChangeFactor second, exactly as passed.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public LineSet(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 ObjectToWrite { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 GainChangeFactor { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// When T1 is double, the default comparer treats NaN as equal to NaN, so two instances
        /// whose GainChangeFactor is NaN compare equal even though NaN == NaN is false.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is LineSet<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// The seed differs from that of every other class here, but that only spreads hashes
        /// apart; telling types apart is left to the type test in Equals.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-120826823 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// When T1 is double, a factor of 0.5 prints as "0.5" under a culture with a dot separator
        /// and as "0,5" under one with a comma. The value's own ToString uses the current culture,
        /// and the null provider passed to string.Format does not reach strings that are already
        /// built.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ ObjectToWrite = {0}, GainChangeFactor = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through parameterControllers with one read through index, with value
    /// equality based on both members.
    /// </summary>
    internal sealed class TreeNodeProvider<T0, T1>
    {
        /// <summary>
        /// Holds the value behind parameterControllers.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind index.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores parameterControllers first and index second; a negative or out-of-range index is
        /// stored as is, since nothing here checks it.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public TreeNodeProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 parameterControllers { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 index { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// If parameterControllers holds a collection type that does not override Equals, two
        /// instances are equal only when they share the very same collection object, not when their
        /// elements match.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is TreeNodeProvider<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Hashing follows the same two-term formula as the other pair holders, so it inherits that
        /// order sensitivity: swapping the two values changes the hash.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-96785590 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Prints parameterControllers and then index, each through its own parameterless ToString.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ parameterControllers = {0}, index = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through curSolo with one read through curFeedSlot; ActivitySerializer
    /// reuses both member names but adds a third value in between, and an instance of one class
    /// never equals an instance of the other.
    /// </summary>
    internal sealed class StubConverter<T0, T1>
    {
        /// <summary>
        /// Holds the value behind curSolo.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores curSolo first and curFeedSlot second, exactly as passed.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public StubConverter(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 curSolo { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 curFeedSlot { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// Both fields must match for a true result; a mismatch in curSolo ends the check before
        /// curFeedSlot is compared.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is StubConverter<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Uses the shared two-term formula from this class's own seed, so equal field values
        /// always give equal hashes within this closed type.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-1097489223 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Output names the members curSolo and curFeedSlot, which are also the first and last
        /// names in ActivitySerializer's output; the class name is not printed, so the text alone
        /// cannot tell the two classes apart.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curSolo = {0}, curFeedSlot = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Holds three values read through curSolo, curInputNumber and curFeedSlot, and compares and
    /// hashes all three.
    /// </summary>
    internal sealed class ActivitySerializer<T0, T1, T2>
    {
        /// <summary>
        /// Holds the value behind curSolo.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind curInputNumber.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Holds the value behind curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 userDataMap;
        /// <summary>
        /// The middle argument becomes curInputNumber, so a call written after StubConverter's
        /// two-argument order needs the extra value inserted in the middle, not appended at the
        /// end.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ActivitySerializer(T0 lockCache, T1 lastLog, T2 userDataMap)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
        }
        public T0 curSolo { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 curInputNumber { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        public T2 curFeedSlot { [System.Diagnostics.DebuggerHidden]get => userDataMap; }
        /// <summary>
        /// All three field pairs must be equal under their default comparers, checked in the order
        /// curSolo, curInputNumber, curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ActivitySerializer<T0, T1, T2> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(userDataMap, d.userDataMap);
        /// <summary>
        /// Three-term form of the scheme: ((seed × M + h0) × M + h1) × M + h2. Here curSolo's hash
        /// carries two extra factors of M, curInputNumber one, and curFeedSlot none.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => ((unchecked(1717973450 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(userDataMap));
        /// <summary>
        /// Prints the three members in constructor order, leaving an empty slot for any null value.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curSolo = {0}, curInputNumber = {1}, curFeedSlot = {2} }}", new object[3] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null, this.userDataMap != null ? this.userDataMap.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through formatComponent with one read through legNum, with value equality
    /// based on both members.
    /// </summary>
    internal sealed class ConditionEditor<T0, T1>
    {
        /// <summary>
        /// Holds the value behind formatComponent.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind legNum.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores formatComponent first and legNum second, with no checks on either.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ConditionEditor(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 formatComponent { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 legNum { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// Returns true only for another instance of this exact closed type whose two fields both
        /// match.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ConditionEditor<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Same two-term hash scheme; only the seed constant sets it apart from the other pair
        /// holders.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(150754680 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Prints formatComponent and then legNum, using each value's own ToString.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ formatComponent = {0}, legNum = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through curFormatter with one read through curFormatData, with value
    /// equality based on both members.
    /// </summary>
    internal sealed class TextFileContext<T0, T1>
    {
        /// <summary>
        /// Holds the value behind curFormatter.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind curFormatData.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores curFormatter first and curFormatData second, as passed.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public TextFileContext(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 curFormatter { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 curFormatData { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// When curFormatter is a reference type that does not override Equals, two instances match
        /// only if they hold the same formatter object.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is TextFileContext<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Two-term hash from this class's own seed; it stays consistent with Equals because both
        /// use the same default comparers.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(1241717157 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Prints curFormatter and then curFormatData.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curFormatter = {0}, curFormatData = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }

    /// <summary>
    /// Holds three values read through curRegular, curPath and curInUse, with value equality based
    /// on all three.
    /// </summary>
    internal sealed class ComponentCollection<T0, T1, T2>
    {
        /// <summary>
        /// Holds the value behind curRegular.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind curPath.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Holds the value behind curInUse.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 userDataMap;
        /// <summary>
        /// Stores curRegular, curPath and curInUse in that order; when T1 is string, an empty path
        /// and a null path are stored as two distinct values.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ComponentCollection(T0 lockCache, T1 lastLog, T2 userDataMap)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
        }
        public T0 curRegular { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 curPath { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        public T2 curInUse { [System.Diagnostics.DebuggerHidden]get => userDataMap; }
        /// <summary>
        /// When T1 is string, the default comparer compares curPath ordinally and case-sensitively,
        /// so paths that differ only in letter case make two instances unequal.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ComponentCollection<T0, T1, T2> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(userDataMap, d.userDataMap);
        /// <summary>
        /// Three-term hash in which the curRegular term is multiplied by M twice more, curPath once
        /// and curInUse not at all.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => ((unchecked(399922239 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(userDataMap));
        /// <summary>
        /// Prints curRegular, curPath and curInUse in order; a path that itself contains braces or
        /// commas is printed verbatim, so the output is not meant to be parsed back.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ curRegular = {0}, curPath = {1}, curInUse = {2} }}", new object[3] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null, this.userDataMap != null ? this.userDataMap.ToString() : null});
    }

    /// <summary>
    /// Groups four values read through ForwardingFunctionName, ForwardingFunctionRegular,
    /// ForwardingFunctionRegularity and ForwardedFunctionIDs, and compares and hashes all four.
    /// </summary>
    internal sealed class DiskDesigner<T0, T1, T2, T3>
    {
        /// <summary>
        /// Holds the value behind ForwardingFunctionName.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind ForwardingFunctionRegular.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Holds the value behind ForwardingFunctionRegularity.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 userDataMap;
        /// <summary>
        /// Holds the value behind ForwardedFunctionIDs.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T3 parentPath;
        /// <summary>
        /// The four values are stored in the order name, regular, regularity, IDs; the two middle
        /// parameters have similar property names, so swapped arguments of matching types go
        /// unnoticed.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public DiskDesigner(T0 lockCache, T1 lastLog, T2 userDataMap, T3 parentPath)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
            this.parentPath = parentPath;
        }
        /// <summary>
        /// Each getter returns its field directly, so reading a property never copies or transforms
        /// the stored value.
        /// </summary>
        public T0 ForwardingFunctionName { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 ForwardingFunctionRegular { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        public T2 ForwardingFunctionRegularity { [System.Diagnostics.DebuggerHidden]get => userDataMap; }
        public T3 ForwardedFunctionIDs { [System.Diagnostics.DebuggerHidden]get => parentPath; }
        /// <summary>
        /// If ForwardedFunctionIDs holds an array or list, the default comparer checks that it is
        /// the same object rather than comparing elements, so two instances built from equal but
        /// separate ID collections are unequal.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is DiskDesigner<T0, T1, T2, T3> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(userDataMap, d.userDataMap) && System.Collections.Generic.EqualityComparer<T3>.Default.Equals(parentPath, d.parentPath);
        /// <summary>
        /// Four-term hash in the same layout as WindowOptions, started from this class's own seed;
        /// for array or list IDs the hash follows the collection object, just as Equals does.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (((unchecked(-2044755080 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(userDataMap)) * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(parentPath));
        /// <summary>
        /// Prints the four members in constructor order; a collection-valued ForwardedFunctionIDs
        /// shows whatever its type's ToString returns, which may not list the IDs.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ ForwardingFunctionName = {0}, ForwardingFunctionRegular = {1}, ForwardingFunctionRegularity = {2}, ForwardedFunctionIDs = {3} }}", new object[4] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null, this.userDataMap != null ? this.userDataMap.ToString() : null, this.parentPath != null ? this.parentPath.ToString() : null});
    }

    /// <summary>
    /// Pairs a value read through slave with one read through index, with value equality based on
    /// both members; TreeNodeProvider also has an index member, but instances of the two classes
    /// never compare equal.
    /// </summary>
    internal sealed class RegistryFactory<T0, T1>
    {
        /// <summary>
        /// Holds the value behind slave.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;
        /// <summary>
        /// Holds the value behind index.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;
        /// <summary>
        /// Stores slave first and index second, accepting any value of either type.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public RegistryFactory(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }
        public T0 slave { [System.Diagnostics.DebuggerHidden]get => lockCache; }
        public T1 index { [System.Diagnostics.DebuggerHidden]get => lastLog; }
        /// <summary>
        /// Compares slave and then index with their default comparers, returning false for null or
        /// for another type.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is RegistryFactory<T0, T1> d && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(lockCache, d.lockCache) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lastLog, d.lastLog);
        /// <summary>
        /// Two-term hash from this class's own seed, so equal slave and index values always give
        /// equal hashes within one closed type.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-718961387 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(lockCache)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lastLog));
        /// <summary>
        /// Prints slave and then index, with empty text in place of a null value.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ slave = {0}, index = {1} }}", new object[2] { this.lockCache != null ? this.lockCache.ToString() : null, this.lastLog != null ? this.lastLog.ToString() : null});
    }
    #endregion structs
}

#pragma warning restore CC0001
#pragma warning restore CC0002
#pragma warning restore CC0003
#pragma warning restore CC0004
#pragma warning restore CC0007
#pragma warning restore CC0008
#pragma warning restore CC0009
#pragma warning restore CC0010
#pragma warning restore CC0011
#pragma warning restore CC0012
#pragma warning restore CC0013
#pragma warning restore CC0015
#pragma warning restore CC0016
#pragma warning restore CC0017
#pragma warning restore CC0018
#pragma warning restore CC0019
#pragma warning restore CC0020
#pragma warning restore CC0021
#pragma warning restore CC0022
#pragma warning restore CC0023
#pragma warning restore CC0024
#pragma warning restore CC0025
#pragma warning restore CC0026
#pragma warning restore CC0027
#pragma warning restore CC0028
#pragma warning restore CC0029
#pragma warning restore CC0030
#pragma warning restore CC0031
#pragma warning restore CC0032
#pragma warning restore CC0033
#pragma warning restore CC0034
#pragma warning restore CC0035
#pragma warning restore CC0036
#pragma warning restore CC0037
#pragma warning restore CC0038
#pragma warning restore CC0039
#pragma warning restore CC0040
#pragma warning restore CC0041
#pragma warning restore CC0042
#pragma warning restore CC0043
#pragma warning restore CC0044
#pragma warning restore CC0045
#pragma warning restore CC0046
#pragma warning restore CC0047
#pragma warning restore CC0048
#pragma warning restore CC0049
#pragma warning restore CC0050
#pragma warning restore CC0051
#pragma warning restore CC0052
#pragma warning restore CC0053
#pragma warning restore CC0054
#pragma warning restore CC0055
#pragma warning restore CC0056
#pragma warning restore CC0057
#pragma warning restore CC0058
#pragma warning restore CC0059
#pragma warning restore CC0060
#pragma warning restore CC0061
#pragma warning restore CC0062
#pragma warning restore CC0063
#pragma warning restore CC0064
#pragma warning restore CC0065
#pragma warning restore CC0066
#pragma warning restore CC0067
#pragma warning restore CC0068
#pragma warning restore CC0069
#pragma warning restore CC0070
#pragma warning restore CC0071
#pragma warning restore CC0072
#pragma warning restore CC0073
#pragma warning restore CC0074
#pragma warning restore CC0075
#pragma warning restore CC0076
#pragma warning restore CC0077
#pragma warning restore CC0078
#pragma warning restore CC0079
#pragma warning restore CC0080
#pragma warning restore CC0081
#pragma warning restore CC0082
#pragma warning restore CC0083
#pragma warning restore CC0084
#pragma warning restore CC0085
#pragma warning restore CC0086
#pragma warning restore CC0087
#pragma warning restore CC0088
#pragma warning restore CC0089

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0004
#pragma warning restore IDE0005
#pragma warning restore IDE0006
#pragma warning restore IDE0007
#pragma warning restore IDE0008
#pragma warning restore IDE0009
#pragma warning restore IDE0010
#pragma warning restore IDE0011
#pragma warning restore IDE0016
#pragma warning restore IDE0017
#pragma warning restore IDE0018
#pragma warning restore IDE0019
#pragma warning restore IDE0020
#pragma warning restore IDE0021
#pragma warning restore IDE0022
#pragma warning restore IDE0024
#pragma warning restore IDE0025
#pragma warning restore IDE0026
#pragma warning restore IDE0027
#pragma warning restore IDE0028
#pragma warning restore IDE0029
#pragma warning restore IDE0030
#pragma warning restore IDE0031
#pragma warning restore IDE0032
#pragma warning restore IDE0033
#pragma warning restore IDE0034
#pragma warning restore IDE0035
#pragma warning restore IDE0036
#pragma warning restore IDE0037
#pragma warning restore IDE0038
#pragma warning restore IDE0039
#pragma warning restore IDE0040
#pragma warning restore IDE0041
#pragma warning restore IDE0042
#pragma warning restore IDE0043
#pragma warning restore IDE0044
#pragma warning restore IDE0045
#pragma warning restore IDE0046
#pragma warning restore IDE0047
#pragma warning restore IDE0048
#pragma warning restore IDE0049
#pragma warning restore IDE0050
#pragma warning restore IDE0051
#pragma warning restore IDE0052
#pragma warning restore IDE0053
#pragma warning restore IDE0054
#pragma warning restore IDE0055
#pragma warning restore IDE0056
#pragma warning restore IDE0057
#pragma warning restore IDE0058
#pragma warning restore IDE0059
#pragma warning restore IDE0060
#pragma warning restore IDE0061
#pragma warning restore IDE0063
#pragma warning restore IDE0064
#pragma warning restore IDE0065
#pragma warning restore IDE0066
#pragma warning restore IDE0067
#pragma warning restore IDE0068
#pragma warning restore IDE0069
#pragma warning restore IDE0070
#pragma warning restore IDE0071
#pragma warning restore IDE0072
#pragma warning restore IDE0073
#pragma warning restore IDE0074
#pragma warning restore IDE0075
#pragma warning restore IDE0077
#pragma warning restore IDE0078
#pragma warning restore IDE0079
#pragma warning restore IDE0080
#pragma warning restore IDE0081
#pragma warning restore IDE0082
#pragma warning restore IDE0083
#pragma warning restore IDE0084
#pragma warning restore IDE0090

#pragma warning restore IDE1001
#pragma warning restore IDE1002
#pragma warning restore IDE1003
#pragma warning restore IDE1004
#pragma warning restore IDE1005
#pragma warning restore IDE1006

#pragma warning restore IDE1500
#pragma warning restore IDE1501
#pragma warning restore IDE1502
#pragma warning restore IDE1503
#pragma warning restore IDE1504
#pragma warning restore IDE1505
#pragma warning restore IDE1506
#pragma warning restore IDE1507
#pragma warning restore IDE1508
#pragma warning restore IDE1509
#pragma warning restore IDE1510

#pragma warning restore IDE2000
#pragma warning restore IDE2001
#pragma warning restore IDE2002
#pragma warning restore IDE2003
#pragma warning restore IDE2004
#pragma warning restore IDE2005
#pragma warning restore IDE2006
#pragma warning restore IDE2007
#pragma warning restore IDE2008
#pragma warning restore IDE2009

#pragma warning restore IDE2100

#pragma warning restore RCS0003
#pragma warning restore RCS0011
#pragma warning restore RCS0012
#pragma warning restore RCS0013
#pragma warning restore RCS0014
#pragma warning restore RCS0015
#pragma warning restore RCS0016
#pragma warning restore RCS0018
#pragma warning restore RCS0019
#pragma warning restore RCS0020
#pragma warning restore RCS0022
#pragma warning restore RCS0023
#pragma warning restore RCS0024
#pragma warning restore RCS0025
#pragma warning restore RCS0026
#pragma warning restore RCS0027
#pragma warning restore RCS0028
#pragma warning restore RCS0029
#pragma warning restore RCS0030
#pragma warning restore RCS0031
#pragma warning restore RCS0032
#pragma warning restore RCS0033
#pragma warning restore RCS0034
#pragma warning restore RCS0035
#pragma warning restore RCS0036
#pragma warning restore RCS0038
#pragma warning restore RCS0039
#pragma warning restore RCS0040
#pragma warning restore RCS0041
#pragma warning restore RCS0043
#pragma warning restore RCS0044
#pragma warning restore RCS0045
#pragma warning restore RCS0046
#pragma warning restore RCS0047
#pragma warning restore RCS0048
#pragma warning restore RCS0049
#pragma warning restore RCS0050
#pragma warning restore RCS0051
#pragma warning restore RCS0052
#pragma warning restore RCS0053
#pragma warning restore RCS0054
#pragma warning restore RCS0055
#pragma warning restore RCS0056
#pragma warning restore RCS0057
#pragma warning restore RCS0058
#pragma warning restore RCS0059
#pragma warning restore RCS0060
#pragma warning restore RCS0061
#pragma warning restore RCS0063
#pragma warning restore RCS0064
#pragma warning restore RCS0065
#pragma warning restore RCS0066
#pragma warning restore RCS0068
#pragma warning restore RCS0070
#pragma warning restore RCS0071
#pragma warning restore RCS0072
#pragma warning restore RCS0073
#pragma warning restore RCS0074
#pragma warning restore RCS0075
#pragma warning restore RCS0076
#pragma warning restore RCS0077
#pragma warning restore RCS0078
#pragma warning restore RCS0079
#pragma warning restore RCS0080
#pragma warning restore RCS0081
#pragma warning restore RCS0082
#pragma warning restore RCS0083
#pragma warning restore RCS0084
#pragma warning restore RCS0085
#pragma warning restore RCS0086
#pragma warning restore RCS0087
#pragma warning restore RCS0088
#pragma warning restore RCS0090
#pragma warning restore RCS0091
#pragma warning restore RCS0092
#pragma warning restore RCS0093
#pragma warning restore RCS0094
#pragma warning restore RCS0095
#pragma warning restore RCS0096
#pragma warning restore RCS0098
#pragma warning restore RCS0100
#pragma warning restore RCS0101

#pragma warning restore RCS1001
#pragma warning restore RCS1002
#pragma warning restore RCS1003
#pragma warning restore RCS1004
#pragma warning restore RCS1005

#pragma warning restore RCS5001
#pragma warning restore RCS5002
#pragma warning restore RCS5003
#pragma warning restore RCS5004
#pragma warning restore RCS5005
#pragma warning restore RCS5007
#pragma warning restore RCS5008
#pragma warning restore RCS5009
#pragma warning restore RCS5010
#pragma warning restore RCS5011
#pragma warning restore RCS5012
#pragma warning restore RCS5013
#pragma warning restore RCS5014
#pragma warning restore RCS5015
#pragma warning restore RCS5016
#pragma warning restore RCS5017
#pragma warning restore RCS5018

#pragma warning restore RCS2000
#pragma warning restore RCS2001
#pragma warning restore RCS2002
#pragma warning restore RCS2003
#pragma warning restore RCS2004
#pragma warning restore RCS2005
#pragma warning restore RCS2006
#pragma warning restore RCS2007

#pragma warning restore RCS6100
#pragma warning restore RCS6101
#pragma warning restore RCS6102
#pragma warning restore RCS6103
#pragma warning restore RCS6400
#pragma warning restore RCS6401
#pragma warning restore RCS8800
