using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.Telnet;
using PRIRORA.TalbeVik.Initialisation;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The console's telnet access switch followed by the server (TelnetAccessControl, the start's
    /// "InitTelnetAccessControl" step): its helper control stands beside the project's own "Automatic"
    /// console control on one assigner, and the switch's LED sets whether telnet is asked for.
    /// </summary>
    public class TelnetAccessControlTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_telnetProperty = typeof(TelnetAndSeverityInit).GetField("s_TelnetEnabledProperty", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void The_telnet_switch_off_asks_for_no_telnet_beside_the_projects_automatic_control()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object telnetBefore = s_telnetProperty.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                // As the project's config monitor makes its control (100's ConfigMonitor), before the step.
                var projectControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
                new ReadonlyLedAssignerFunction("TelnetAccess", AssignerRegularity.PerConsole, 0, 0, LedValueEventArgs.Off);

                new TelnetAccessControl(assigner);

                Assert.Equal(false, (bool?)s_telnetProperty.GetValue(null));
                System.GC.KeepAlive(projectControl);
            }
            finally
            {
                s_telnetProperty.SetValue(null, telnetBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
