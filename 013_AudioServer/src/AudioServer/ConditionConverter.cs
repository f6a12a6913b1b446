using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Equality and hash use the same two fields, so equal pairs always hash
/// alike.
/// </summary>
sealed class ConditionConverter<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public ConditionConverter(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curIndex => this.wrapperLength;

public TSecond curBlock => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	ConditionConverter<TFirst, TSecond> tuple = value as ConditionConverter<TFirst, TSecond>;
	// Returns false for null or another type. Null fields are handled by EqualityComparer.Default.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// The multiply-add combine keeps field order significant. The arithmetic is unchecked and
	// wraps.
	return ((unchecked(390405907 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field is printed as empty text. The doubled braces print as literal braces.
	return String.Format(null, "{{ curIndex = {0}, curBlock = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
