namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Program.ExitWith(exitCode)
    /// </summary>
    internal static class AspectManager
    {
        internal static void PublishPartition(int exitCode)
        {
            Program.ExitWith(exitCode);
        }
    }
}
