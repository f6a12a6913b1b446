/*
 * Holds the single trace source, "TempestDante.Metering", that metering code writes through.
 */
namespace TempestDante.Metering {
    using global::PRIRORA.Severity;

    static class MeteringTrace {

        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }
}
