/*
 * Defines an immutable pair that holds a classification value and a handler value, with
 * value-based equality, hashing and text output. It also defines an abstract base for
 * classification handlers whose per-item check approves every classification, so subclasses
 * inherit that check unchanged.
 */
using System;

namespace IODevice.ClientControl
{
    internal sealed class ClassificationHandlerPair<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 classificationValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 handlerValue;

        [System.Diagnostics.DebuggerHidden]
        public ClassificationHandlerPair(T0 classificationValue, T1 handlerValue)
        {
            this.classificationValue = classificationValue;
            this.handlerValue = handlerValue;
        }

        public T0 classification
        {
            get { return classificationValue; }
        }

        public T1 handler
        {
            get { return handlerValue; }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            // The `as` cast yields null for null or any other type, so Equals returns false then.
            // Otherwise both fields are compared with the default comparers, which also treat two
            // nulls as equal.
            ClassificationHandlerPair<T0, T1> other = obj as ClassificationHandlerPair<T0, T1>;
            return other != null
                   && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.classificationValue,
                       other.classificationValue)
                   && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.handlerValue,
                       other.handlerValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash is built in order: a fixed seed, then the first field's hash, then a
            // multiplication, then the second field's hash. Swapping the two values therefore
            // usually changes the result.
            return
                ((unchecked(-1509531970*-1521134295)
                  + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.classificationValue))*-1521134295
                 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.handlerValue));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            T0 classificationCopy = this.classificationValue;
            T1 handlerCopy = this.handlerValue;
            // Doubled braces print as literal braces, so a pair of 3 and "x" formats as "{
            // classification = 3, handler = x }". A null field becomes a null argument and prints
            // as an empty string.
            return
                (string.Format(
                     (global::System.IFormatProvider) null, "{{ classification = {0}, handler = {1} }}",
                     new object[]
                     {
                         (object) classificationCopy != null ? classificationCopy.ToString() : null,
                         (object) handlerCopy != null ? handlerCopy.ToString() : null
                     }));
        }
    }

    internal abstract class AcceptAllClassificationsHandler : PRIRORA.IODevice.ClientControl.ClassificationsHandler
    {
        protected AcceptAllClassificationsHandler()
        {
        }

        public override bool HandleClassificationAtIndex(PRIRORA.NetworkTypes.IODevice.Classification classification,
                                                         int index)
        {
            // Both the classification and the index are ignored, and the result is true for every
            // input.
            return true;
        }
    }
}
