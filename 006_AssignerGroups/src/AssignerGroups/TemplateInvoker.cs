/*
 * Read-only pair of two values with value equality, so it can serve as a dictionary or set key.
 * Equals is true only for another instance of the same closed type whose two values match under
 * the default equality comparers. GetHashCode combines the two values' hashes with fixed
 * constants.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.AssignerGroups {
    internal sealed class TemplateInvoker<T0, T1> {
        private readonly T0 lockCache;
        private readonly T1 lastLog;

        public TemplateInvoker(T0 lockCache, T1 lastLog) {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        public T0 containedControlGroup {
            get { return this.lockCache; }
        }
        public T1 containedFunctionGroup {
            get { return this.lastLog; }
        }

        public override bool Equals(object value) {
            TemplateInvoker<T0, T1> o = value as TemplateInvoker<T0, T1>;
            return o != null && EqualityComparer<T0>.Default.Equals(this.lockCache, o.lockCache) && EqualityComparer<T1>.Default.Equals(this.lastLog, o.lastLog);
        }

        public override int GetHashCode() {
            // The arithmetic is unchecked, so overflow wraps instead of throwing, and equal pairs
            // always give equal hashes.
            return unchecked(-784656359 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
        }

        public override string ToString() {
            // A null value appears as empty text after its label.
            return $"{{ containedControlGroup = {this.lockCache?.ToString()}, containedFunctionGroup = {this.lastLog?.ToString()} }}";
        }
    }

}
