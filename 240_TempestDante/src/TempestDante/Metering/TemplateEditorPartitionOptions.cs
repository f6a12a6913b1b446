using PRIRORA.Severity;

namespace TempestDante.Metering
{
    static class TemplateEditorPartitionOptions
    {
        /// <summary>
        /// Assembly-scope severity trace source instance.
        /// </summary>
        public readonly static SeverityTraceSource activeSession = new SeverityTraceSource("TempestDante.Metering");
    }
}
