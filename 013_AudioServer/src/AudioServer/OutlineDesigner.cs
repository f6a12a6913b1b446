using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Two instances with equal fields are equal and always share a hash code.
/// </summary>
sealed class OutlineDesigner<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public OutlineDesigner(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curSolo => this.wrapperLength;

public TSecond curFeedSlot => this.wrapperAvailable;

[DebuggerHidden]
public override Boolean Equals(Object value)
{
	OutlineDesigner<TFirst, TSecond> tuple = value as OutlineDesigner<TFirst, TSecond>;
	// Returns false on null or a mismatched type. The default comparers allow null fields on both
	// sides.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// The multiply-then-add chain keeps field order significant. The arithmetic is unchecked, so
	// large products wrap.
	return ((unchecked(-1097489223 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field prints as empty text. The doubled braces are literal braces.
	return String.Format(null, "{{ curSolo = {0}, curFeedSlot = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
