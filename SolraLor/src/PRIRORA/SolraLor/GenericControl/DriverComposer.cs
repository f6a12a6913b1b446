namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Composes SolraLor's own generic control at the start, before the device drivers are composed:
    /// the profiler with its on/off parameter controller factory, the one the drivers' factories,
    /// registered after it, take over from for the parameters they control.
    /// </summary>
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            Profiler profiler = Profiler.Instance;
        }
    }
}
