using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// The console name page (246's ConsoleNameViewModel) on a fresh assigner.
    /// </summary>
    public class ConsoleNameViewModelTests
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

        [Fact]
        public void TheConsoleNameShowsTheNameItsFunctionDisplaysAndSendsANameTypedIn()
        {
            object before = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var consoleName = new ConsoleNameViewModel();
                new AssignerScope { Regularity = AssignerRegularity.PerConsole }.Load(consoleName);
                var nameControl = new ControlId("ConsoleNameSetting", AssignerRegularity.PerConsole, 0, 0);
                var function = new EchoFunction("Echo.ConsoleNameSetting");
                TheAssigner.TheAssigner.AssignById(nameControl, function.Id);
                var changed = new List<string>();
                consoleName.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                function.SendToDisplays(new TextValueEventArgs("Desk A"));
                consoleName.CurrentName = "Desk B";

                Assert.Equal("Desk A", consoleName.CurrentName);
                Assert.Contains(nameof(ConsoleNameViewModel.CurrentName), changed);
                Assert.Equal("Desk B", Assert.IsType<TextValueEventArgs>(Assert.Single(function.Inputs)).TxtValue);
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, before);
            }
        }
    }
}
