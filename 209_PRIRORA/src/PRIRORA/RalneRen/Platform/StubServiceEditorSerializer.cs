namespace PRIRORA.RalneRen.Platform
{

    // Checks whether the platform runs on a specific processor.
    internal static class StubServiceEditorSerializer
    {
        public static readonly string parentUri = "Intel(R) Core(TM) i7-4790S CPU @ 3.20GHz";

        public static bool ReplaceBuilder()
        {
            HardwareInformation.BuildData();

            return HardwareInformation.ProcessorName.Value == parentUri;
        }
    }
}
