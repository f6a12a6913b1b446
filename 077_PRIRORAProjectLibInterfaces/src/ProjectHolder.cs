/*
 * Holds one process-wide IProvidesProjects, stored by RegisterProjects and read through Instance.
 * Registration must come before the first read.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib.Interfaces
{
    public static class ProjectHolder
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("ProjectHolder", SourceLevels.Information);

        private static IProvidesProjects s_instance;

        public static IProvidesProjects Instance
        {
            get
            {
                // A read before registration logs an error and fails an assertion; if execution
                // continues past it, null is returned.
                if (s_instance == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                                       "Instance accessed but no IProjects instance has been registered.");
                    PriroraAssert.Fail("IProvidesProjects instance not initialised.");
                }

                return s_instance;
            }
        }

        public static void RegisterProjects(IProvidesProjects projects)
        {
            // Registration is meant to happen once; this assertion flags a repeat call.
            PriroraAssert.Assert(s_instance == null, "ProjectHolder.RegisterProjects called more than once!");
            s_instance = projects;
        }
    }
}
