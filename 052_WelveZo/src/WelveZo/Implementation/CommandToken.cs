/*
 * Immutable pair of a deviceName and a deviceId with value equality. Two tokens are equal only
 * when both are the same closed generic type and both fields match under the default equality
 * comparers. The hash combines the two field hashes with a fixed seed, so equal tokens hash alike.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Implementation {
	internal sealed class CommandToken<T0, T1> {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 deviceNameField;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 deviceIdField;

		[DebuggerHidden]
		public CommandToken(T0 deviceName, T1 deviceId) {
			deviceNameField = deviceName;
			deviceIdField = deviceId;
		}

		public T0 deviceName {
			get { return deviceNameField; }
		}

		public T1 deviceId {
			get { return deviceIdField; }
		}

		[DebuggerHidden]
		public override bool Equals(object value) {
			var other = value as CommandToken<T0, T1>;
			return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceNameField, other.deviceNameField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(deviceIdField, other.deviceIdField);
		}

		[DebuggerHidden]
		public override int GetHashCode() {
			return (unchecked(-129746364 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceNameField)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(deviceIdField);
		}

		[DebuggerHidden]
		public override string ToString() {
			// A null field is formatted as an empty value. For example, a name of null and an id
			// of 7 give "{ deviceName = , deviceId = 7 }".
			return string.Format((System.IFormatProvider) null, "{{ deviceName = {0}, deviceId = {1} }}", deviceNameField?.ToString(), deviceIdField?.ToString());
		}
	}
}
