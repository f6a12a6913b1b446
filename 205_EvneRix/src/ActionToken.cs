namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value[index]
    /// </summary>
    internal static class ActionToken
    {
        internal static char ChangeLine(string value, int index)
        {
            return value[index];
        }
    }
}
