/*
 * An immutable pair of a domain value and a number value with value equality. Two instances are
 * equal when both parts are equal under their default comparers, and ToString prints both parts.
 */
using System;
using System.Diagnostics;

namespace LiveAudioServer
{
	sealed class PartitionSettingsConditionInfo<TDomain, TNumber>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly TDomain domainValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly TNumber numberValue;

		[DebuggerHidden]
		public PartitionSettingsConditionInfo(TDomain domain, TNumber number)
		{
			this.domainValue = domain;
			this.numberValue = number;
		}

		public TDomain domain { get { return domainValue; } }

		public TNumber number { get { return numberValue; } }

		[DebuggerHidden]
		public override bool Equals(object value)
		{
			// A null or a value of another type gives false.
			var other = value as PartitionSettingsConditionInfo<TDomain, TNumber>;
			return other != null
				&& System.Collections.Generic.EqualityComparer<TDomain>.Default.Equals(domainValue, other.domainValue)
				&& System.Collections.Generic.EqualityComparer<TNumber>.Default.Equals(numberValue, other.numberValue);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// Combines the two part hashes with a seeded multiply-and-add scheme, so equal pairs
			// hash equally and swapping the parts usually changes the hash.
			return (unchecked(1854147913 * -1521134295) + System.Collections.Generic.EqualityComparer<TDomain>.Default.GetHashCode(domainValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TNumber>.Default.GetHashCode(numberValue);
		}

		[DebuggerHidden]
		public override string ToString()
		{
			return
				string.Format(
					"{{ domain = {0}, number = {1} }}",
					domainValue == null ? null : domainValue.ToString(),
					numberValue == null ? null : numberValue.ToString());
		}
	}
}
