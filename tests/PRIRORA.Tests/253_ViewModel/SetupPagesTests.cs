using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Licence;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The system setup page's licence page (253), loaded in a console scope on a fresh assigner (the
    /// metering and brightness pages hold WPF real values and are not run here).
    /// </summary>
    public class SetupPagesTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its control sends and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        /// <summary>Runs the test on a fresh assigner and puts the process's one back.</summary>
        private static void OnFreshAssigner(Action test)
        {
            object before = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                test();
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, before);
            }
        }

        private static AssignerScope ConsoleScope(string prefix = null) =>
            new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole };

        private static EchoFunction Assign(ControlId controlId)
        {
            var function = new EchoFunction("Echo." + controlId.Name);
            TheAssigner.TheAssigner.AssignById(controlId, function.Id);
            return function;
        }

        private static IEnumerable<SwitchEventType> Switches(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Select(e => e.SwitchValue);

        [Fact]
        public void TheLicencePageShowsTheConsoleIdItIsSentAndAsksForItsExport()
        {
            OnFreshAssigner(() =>
            {
                var licence = new LicenceDetailsViewModel();
                ConsoleScope("Licence.").Load(licence);
                var display = Assign(licence.LicenceDetailsListDisplayViewModel.ControlId);
                var export = Assign(new ControlId("Licence.ExportConsoleId", AssignerRegularity.PerConsole, 0, 0));

                display.SendToDisplays(new LicenceDetailsListValueEventArgs(new List<LicenceDetailDisplayValues> { new LicenceDetailDisplayValues() }, "Console-7"));
                licence.ExportConsoleId();

                Assert.Equal("Licence.DisplayLicenceDetails", licence.LicenceDetailsListDisplayViewModel.ControlId.Name);
                Assert.Equal("Console-7", licence.LicenceDetailsListDisplayViewModel.ConsoleId);
                Assert.Single(licence.LicenceDetailsListDisplayViewModel.LicenceDetails);
                Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.Release }, Switches(export).ToArray());
            });
        }
    }
}
