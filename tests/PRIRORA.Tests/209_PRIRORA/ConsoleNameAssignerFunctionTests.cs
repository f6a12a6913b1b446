using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleName;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class ConsoleNameAssignerFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static int s_next;

        /// <summary>
        /// Off a console the machine cannot be renamed: the name entered is refused, no change is
        /// told, and the displays are put back to the name in use.
        /// </summary>
        [Fact]
        public void ANameEnteredOffAConsoleIsRefusedAndTheDisplaysShowTheNameInUse()
        {
            Assigner assigner;
            lock (typeof(Assigner)) assigner = Assigner.TheAssigner ?? new TestAssigner();
            string name = "ConsoleNameSetting.209." + Interlocked.Increment(ref s_next);
            var function = new ConsoleNameAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs("InUse"));
            var control = new EventAssignerControl(name + ".Control", AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => displays.Add(e);
            int changes = 0;
            function.ConsoleNameChanged += (s, e) => changes++;
            assigner.AssignById(control, function.Id);

            control.Send(new TextValueEventArgs("NewName"));

            Assert.Equal(0, changes);
            Assert.Equal("InUse", ((TextValueEventArgs)displays[displays.Count - 1]).TxtValue);
        }
    }
}
