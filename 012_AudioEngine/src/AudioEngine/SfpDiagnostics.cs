/*
 * Plain data holder: a presence flag and four settable float readings, with no logic.
 */
namespace AudioEngine
{
    internal class SfpDiagnostics
    {
        public bool SfpPresent { get; set; }
        public float RxPwr { get; set; }
        public float TxPwr { get; set; }
        public float Temp { get; set; }
        public float Vcc { get; set; }
    }
}
