namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value.ToString(format)
    /// </summary>
    internal static class StubFactory
    {
        internal static string ChangeLine(ref byte value, string format)
        {
            return value.ToString(format);
        }
    }
}
