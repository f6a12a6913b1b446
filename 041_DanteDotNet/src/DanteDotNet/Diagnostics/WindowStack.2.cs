/*
 * Holds an immutable pair of a device value and a configs value, with value-based equality,
 * hashing and text output. It has the same shape as ToolbarSerializer but a different hash seed
 * and different member names. An instance never equals a ToolbarSerializer, even when both hold
 * the same values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class WindowStack<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TFirst deviceField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TSecond configsField;

        [DebuggerHidden]
        public WindowStack(TFirst device, TSecond configs)
        {
            this.deviceField = device;
            this.configsField = configs;
        }

        public TFirst device
        {
            get { return this.deviceField; }
        }

        public TSecond configs
        {
            get { return this.configsField; }
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // Each member is compared with the default comparer for its type argument, so equality
            // of configs follows whatever Equals its type defines.
            var other = obj as WindowStack<TFirst, TSecond>;
            return other != null &&
                   EqualityComparer<TFirst>.Default.Equals(this.deviceField, other.deviceField) &&
                   EqualityComparer<TSecond>.Default.Equals(this.configsField, other.configsField);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(306775963*-1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(deviceField))*-1521134295 +
                   EqualityComparer<TSecond>.Default.GetHashCode(configsField);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as { device = A, configs = B }, and a null member prints as
            // empty.
            return string.Format("{{ device = {0}, configs = {1} }}", deviceField, configsField);
        }
    }
}
