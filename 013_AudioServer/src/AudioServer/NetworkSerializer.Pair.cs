using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Equals and GetHashCode use the same two fields, so instances can serve as
/// keys.
/// </summary>
sealed class NetworkSerializer<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public NetworkSerializer(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst Format => this.wrapperLength;

public TSecond Legends => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	NetworkSerializer<TFirst, TSecond> tuple = value as NetworkSerializer<TFirst, TSecond>;
	// Returns false for null or a mismatched type. Null fields are compared safely through the
	// default comparers.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Each field hash is added after a multiply, so field order matters. The result wraps instead
	// of overflowing.
	return ((unchecked(1509996889 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field is printed as empty text. The escaped braces print as literal braces.
	return String.Format(null, "{{ Format = {0}, Legends = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
