using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Equality and hash cover the same two fields, which keeps it valid as a
/// key.
/// </summary>
sealed class EditorSettings<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public EditorSettings(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst formatComponent => this.wrapperLength;

public TSecond legNum => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	EditorSettings<TFirst, TSecond> tuple = value as EditorSettings<TFirst, TSecond>;
	// Returns false for null or a different type. Null fields compare through
	// EqualityComparer.Default without throwing.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// The hash is built as a multiply-add chain, so field order matters. Unchecked arithmetic
	// wraps instead of throwing.
	return ((unchecked(150754680 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field is printed as empty text. The escaped braces print literally.
	return String.Format(null, "{{ formatComponent = {0}, legNum = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
