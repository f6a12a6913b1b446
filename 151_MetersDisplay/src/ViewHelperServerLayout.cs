/*
 * Creates a MeterGroupDesigner and runs TestEmulator on it; AppStartup calls this before the main
 * window exists.
 */
#region using

#endregion

namespace MetersDisplay
{
    public static class ViewHelperServerLayout
    {
        public static void EnablePane()
        {
            new MeterGroupDesigner().TestEmulator();
        }
    }
}
