using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// Class to add floating-point number comparing.
/// </summary>
public static class FormSettings {
    /// <summary>
    /// Compare two floating point numbers with some accuracy.
    /// </summary>
    /// <param name="value"></param> The value to test.
    /// <param name="other"></param> The value to test against.
    /// <param name="maxUlps"></param> The adjustment in ULPs (units last place).
    /// <returns>True if numbers are equal.</returns>
    public static Boolean ProcessVector(this Double value, Double other, Int64 maxUlps = 5) {
        return ConnectStream(value,other,maxUlps);
    }

    private static Boolean ConnectStream(Double value, Double other, Int64 maxUlps) {
        var valueBits = FormatAction(value);
        var otherBits = FormatAction(other);
        // NaN bit patterns compare as ordinary numbers here.
        return maxUlps >= 0 && unchecked((UInt64)(valueBits > otherBits ? valueBits - otherBits : otherBits - valueBits)) <= (UInt64)maxUlps;
    }

    private static Int64 FormatAction(Double value) {
        var int64    = ResolveCommand(value);
        // Maps negative doubles, whose raw bits sort in reverse, onto a single ordered integer
        // line. +0.0 and -0.0 both map to 0, so they compare equal.
        return (int64 >= 0) ? int64 : (Int64.MinValue - int64);
    }

    private static Int64 ResolveCommand(Double value) {
        ServerResolver converter;
        converter = default(ServerResolver);
        converter.maybeDouble = value;
        return converter.asInt64;
    }

    /// <summary>
    /// Both fields share offset 0, so writing the double and reading the long reinterprets the same
    /// 8 bytes without converting.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct ServerResolver {
        [FieldOffset(0)]
        public readonly Int64  asInt64;
        [FieldOffset(0)]
        public          Double maybeDouble;
    }
}
}
