using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable triple compared by value. All three fields take part in Equals and GetHashCode, so
/// instances can serve as dictionary keys.
/// </summary>
sealed class ServerSet<TFirst, TSecond, TThird>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TThird nextHandler;

[DebuggerHidden]
public ServerSet(TFirst wrapperLength, TSecond wrapperAvailable, TThird nextHandler)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
	this.nextHandler = nextHandler;
}

public TFirst curSolo => this.wrapperLength;

public TSecond curInputNumber => this.wrapperAvailable;

public TThird curFeedSlot => this.nextHandler;

[DebuggerHidden]
public override Boolean Equals(Object value)
{
	ServerSet<TFirst, TSecond, TThird> tuple = value as ServerSet<TFirst, TSecond, TThird>;
	// Fields are compared in order and evaluation stops at the first mismatch. Null or another
	// type gives false.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable)
		   && EqualityComparer<TThird>.Default.Equals(nextHandler, tuple.nextHandler);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Three-step order-sensitive combine: after each field the running value is multiplied again,
	// so reordering the fields changes the hash. Overflow wraps.
	return (((unchecked(1717973450 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) *
			 -1521134295) + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable)) * -1521134295
		   + EqualityComparer<TThird>.Default.GetHashCode(nextHandler);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields print as empty text and never throw. The doubled braces give literal braces.
	return String.Format(null, "{{ curSolo = {0}, curInputNumber = {1}, curFeedSlot = {2} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString(),
		this.nextHandler?.ToString());
}
}
}
