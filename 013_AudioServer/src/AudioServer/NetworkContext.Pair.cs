using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Both fields take part in Equals and GetHashCode, so equal instances always
/// hash alike.
/// </summary>
sealed class NetworkContext<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public NetworkContext(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst ObjectToWrite => this.wrapperLength;

public TSecond GainChangeFactor => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	NetworkContext<TFirst, TSecond> tuple = value as NetworkContext<TFirst, TSecond>;
	// Returns false on null or another type. Null fields are handled by EqualityComparer.Default,
	// so two null pairs count as equal.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Multiplies, then adds each field hash, so field order changes the result. Unchecked
	// arithmetic lets the value wrap instead of overflowing.
	return ((unchecked(-120826823 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field is written as an empty value. The doubled braces become single literal braces
	// in the output.
	return String.Format(null, "{{ ObjectToWrite = {0}, GainChangeFactor = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
