/*
 * Declares two immutable generic pairs and two static holders of trace sources. XmlFileConverter
 * and PageContext each store two values set once in the constructor and expose them through
 * read-only properties. Both compare by value: two instances are equal when both stored values
 * match under the default comparers, with hash codes and ToString built from the same pair. The
 * two differ only in property names and hash seed. MemoryToken and ContextTree each create one
 * SeverityTraceSource in a static initializer and return that same instance from Trace.
 */
namespace PRIRORA.AssignerLib
{
    internal sealed class XmlFileConverter<T0, T1>
    {
        private readonly T0 activeSession;

        private readonly T1 parentLock;

        public XmlFileConverter(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        public T0 control => activeSession;

        public T1 function => parentLock;

        public override bool Equals(object value)
        {
            XmlFileConverter<T0, T1> other = value as XmlFileConverter<T0, T1>;
            // A null argument or an object of another type yields false; two null fields count as
            // equal under the default comparer.
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeSession, other.activeSession) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(parentLock, other.parentLock);
        }

        public override int GetHashCode()
        {
            // Mixes both field hashes by multiply-and-add; unchecked lets the constant product
            // compile even though it overflows int.
            return (unchecked(1899156865 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, and a null field formats as empty, so control 5
            // with a null function gives "{ control = 5, function =  }".
            return string.Format((System.IFormatProvider)null, "{{ control = {0}, function = {1} }}", activeSession?.ToString(), parentLock?.ToString());
        }
    }

    internal sealed class PageContext<T0, T1>
    {
        private readonly T0 activeSession;

        private readonly T1 parentLock;

        public PageContext(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        public T0 ctrl => activeSession;

        public T1 fn => parentLock;

        public override bool Equals(object value)
        {
            PageContext<T0, T1> other = value as PageContext<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeSession, other.activeSession) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(parentLock, other.parentLock);
        }

        public override int GetHashCode()
        {
            // Same mixing as XmlFileConverter but with a different seed.
            return (unchecked(-881103925 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }

        public override string ToString()
        {
            return string.Format((System.IFormatProvider)null, "{{ ctrl = {0}, fn = {1} }}", activeSession?.ToString(), parentLock?.ToString());
        }
    }

    internal static class MemoryToken
    {
        /// <summary>
        /// Returns the single instance made by the static initializer below.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource Trace => activeSession;

        private static readonly PRIRORA.Severity.SeverityTraceSource activeSession = (new PRIRORA.Severity.SeverityTraceSource("EnumToReal"));
    }

    internal static class ContextTree
    {
        public static PRIRORA.Severity.SeverityTraceSource Trace => activeSession;

        private static readonly PRIRORA.Severity.SeverityTraceSource activeSession = (new PRIRORA.Severity.SeverityTraceSource("EnumToSwitch"));
    }
}
