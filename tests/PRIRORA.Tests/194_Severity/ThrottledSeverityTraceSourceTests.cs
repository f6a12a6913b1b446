using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Severity
{
    /// <summary>
    /// The throttled trace source as DeviceManagement's tile bitmap updater makes it: a name, a level
    /// and a throttle, traced through TraceEvent.
    /// </summary>
    [Collection("Console")]
    public class ThrottledSeverityTraceSourceTests
    {
        private static ThrottledSeverityTraceSource Make(string name, IThrottles throttle, StringWriter written)
        {
            var trace = throttle == null
                ? new ThrottledSeverityTraceSource(name, SourceLevels.Information)
                : new ThrottledSeverityTraceSource(name, SourceLevels.Information, throttle);
            // Off the program's console and log: only the test's own listener hears it.
            Singleton<SeveritySetter>.Instance.Remove(trace);
            trace.Listeners.Add(new TextWriterTraceListener(written));
            return trace;
        }

        private static int Count(StringWriter written, string text)
        {
            return written.ToString().Split('\n').Count(line => line.Contains(text));
        }

        [Fact]
        public void ARepeatedErrorGetsThroughOnlyWhileItsThrottleLetsItUntilReset()
        {
            var written = new StringWriter();
            var trace = Make("Tests.ThrottledSource", new MaxCountThrottler(3), written);

            for (int i = 0; i < 5; i++) trace.TraceEvent(TraceEventType.Error, 0, "fault {0}", i);
            trace.ViewAction(0);
            trace.TraceEvent(TraceEventType.Error, 0, "fault {0}", 5);

            Assert.Equal(4, Count(written, ": fault "));
            Assert.Equal(0, Count(written, "fault 3"));
            Assert.Equal(1, Count(written, "fault 5"));
        }

        [Fact]
        public void WithoutAThrottleIdZeroBacksOffAndAnIdWithNoneAlwaysPasses()
        {
            var written = new StringWriter();
            var trace = Make("Tests.ThrottledSourceDefault", null, written);

            for (int i = 1; i <= 25; i++)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "repeat " + i);
                trace.TraceEvent(TraceEventType.Warning, 7, "free " + i);
            }

            Assert.Equal(11, Count(written, ": repeat "));
            Assert.Equal(25, Count(written, ": free "));
        }
    }
}
