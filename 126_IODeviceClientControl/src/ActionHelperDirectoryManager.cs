using System.Collections.Generic;

namespace IODevice.ClientControl
{
    /// <summary>
    /// Pairs a classification with the handler that acts on it.
    /// </summary>
    /// <typeparam name="T0">The type of the captured classification.</typeparam>
    /// <typeparam name="T1">The type of the captured handler.</typeparam>
    internal sealed class ActionHelperDirectoryManager<T0, T1>
    {
        public ActionHelperDirectoryManager(T0 classification, T1 handler)
        {
            this.classification = classification;
            this.handler = handler;
        }

        public T0 classification { get; }

        public T1 handler { get; }

        public override bool Equals(object value)
        {
            // Null or another type gives null, so Equals returns false; default comparers also
            // accept null members.
            var other = value as ActionHelperDirectoryManager<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(classification, other.classification)
                && EqualityComparer<T1>.Default.Equals(handler, other.handler);
        }

        public override int GetHashCode()
        {
            // Overflow is expected here; unchecked keeps it wrapping even when the build enables
            // overflow checking.
            unchecked
            {
                int hash = -1509531970 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(classification);
                return hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(handler);
            }
        }

        public override string ToString()
        {
            // Doubled braces print literally; a null member prints as empty text.
            return string.Format("{{ classification = {0}, handler = {1} }}", classification?.ToString(), handler?.ToString());
        }
    }
}
