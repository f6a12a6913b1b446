using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using Xunit;

namespace PRIRORA.Tests.UtilsPlatform
{
    public class WindowsServiceManagerTests
    {
        private sealed class ListListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message) { }

            public override void WriteLine(string message) { }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                lock (Lines) Lines.Add(eventType + ": " + string.Format(format, args));
            }
        }

        /// <summary>
        /// The audio server's provider, as the program sets it: a service it cannot restart (none of
        /// that name here) is traced as an error and the restart's task still ends, so a caller such
        /// as the ConMon client is not left waiting.
        /// </summary>
        [Fact]
        public void AServiceThatCannotBeRestartedIsTracedAndTheTaskEnds()
        {
            var trace = new TraceSource("WindowsServiceManagerTest", SourceLevels.All);
            var listener = new ListListener();
            trace.Listeners.Clear();
            trace.Listeners.Add(listener);
            IServiceManagement previous = ServiceManager.ServiceManagement;
            ServiceManager.SetServiceManagementProvider(new WindowsServiceManager(trace));
            try
            {
                var task = ServiceManager.ServiceManagement.RestartServiceAsync("NoSuchServiceHere82");

                Assert.True(task.Wait(TimeSpan.FromSeconds(60)));
                Assert.False(task.IsFaulted);
                Assert.Contains(listener.Lines, line => line.StartsWith("Error: Unable to restart service NoSuchServiceHere82"));
            }
            finally
            {
                ServiceManager.SetServiceManagementProvider(previous);
            }
        }
    }
}
