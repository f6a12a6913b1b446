namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new object()
    /// </summary>
    internal static class FunctionEditor
    {
        internal static object ChangeLine()
        {
            return new object();
        }
    }
}
