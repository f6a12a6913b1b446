using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair whose equality and hash both cover the two fields, so equal pairs always
/// hash alike.
/// </summary>
sealed class DockingPaneConverter<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public DockingPaneConverter(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curFormatter => this.wrapperLength;

public TSecond curFormatData => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	DockingPaneConverter<TFirst, TSecond> tuple = value as DockingPaneConverter<TFirst, TSecond>;
	// Null or another type yields false. Null fields are fine because the default comparers handle
	// them.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Each field is folded in after a multiply, so swapping the values changes the hash. The
	// arithmetic wraps on overflow.
	return ((unchecked(1241717157 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields show as empty text. The doubled braces print as single literal braces.
	return String.Format(null, "{{ curFormatter = {0}, curFormatData = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
