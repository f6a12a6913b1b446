using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable four-value holder compared by value. All four fields feed both Equals and GetHashCode,
/// so equal instances always hash alike and work as dictionary keys.
/// </summary>
sealed class PackageDesigner<TFirst, TSecond, TThird, TFourth>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TThird nextHandler;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFourth nextMessage;

[DebuggerHidden]
public PackageDesigner(TFirst wrapperLength, TSecond wrapperAvailable, TThird nextHandler, TFourth nextMessage)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
	this.nextHandler = nextHandler;
	this.nextMessage = nextMessage;
}

public TFirst ForwardingFunctionName => this.wrapperLength;

public TSecond ForwardingFunctionRegular => this.wrapperAvailable;

public TThird ForwardingFunctionRegularity => this.nextHandler;

public TFourth ForwardedFunctionIDs => this.nextMessage;

[DebuggerHidden]
public override Boolean Equals(Object value)
{
	PackageDesigner<TFirst, TSecond, TThird, TFourth> tuple = value as PackageDesigner<TFirst, TSecond, TThird, TFourth>;
	// Fields are checked first to fourth and evaluation stops at the first difference. Null or
	// another type gives false, and null fields are handled by the default comparers.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable)
		   && EqualityComparer<TThird>.Default.Equals(nextHandler, tuple.nextHandler)
		   && EqualityComparer<TFourth>.Default.Equals(nextMessage, tuple.nextMessage);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Four-step order-sensitive combine: multiply, then add each field hash in turn. Changing the
	// field order or the seed changes every hash. Unchecked arithmetic lets the products wrap
	// without throwing.
	return ((((unchecked(-2044755080 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
			+ EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable)) * -1521134295
		   + EqualityComparer<TThird>.Default.GetHashCode(nextHandler)) * -1521134295
		   + EqualityComparer<TFourth>.Default.GetHashCode(nextMessage);
}

[DebuggerHidden]
public override String ToString()
{
	// All four fields are printed in order, with a null field shown as empty text. The doubled
	// braces produce literal braces.
	return String.Format(null, "{{ ForwardingFunctionName = {0}, ForwardingFunctionRegular = {1}, ForwardingFunctionRegularity = {2}, ForwardedFunctionIDs = {3} }}",
		this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString(), this.nextHandler?.ToString(), this.nextMessage?.ToString());
}
}
}
