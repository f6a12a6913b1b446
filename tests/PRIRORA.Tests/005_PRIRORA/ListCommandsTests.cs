using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    /// <summary>
    /// The assigner's diagnostics level lists its local controls (LCons) and functions (LFuncs), filtered
    /// by the switches typed, through the list commands AssignerLib builds from 206's copies.
    /// </summary>
    [Collection("Console")]
    public class ListCommandsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static int s_next;

        private static string Unique(string name) => name + "List005x" + System.Threading.Interlocked.Increment(ref s_next);

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner();
        }

        /// <summary>Types a line at the assigner's level, reached through a test level.</summary>
        private static string Type(Assigner assigner, string line)
        {
            var testLevel = Singleton<Interp>.Instance.FindOrAddLevel("ASSTST005", "Assigner list tests");
            if (testLevel.RegisterProcess("ASSigner") == null)
            {
                testLevel.AddCmd(assigner.CmdLevel);
            }
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), "ASSTST005.ASSigner." + line);
        }

        [Fact]
        public void ListingControlsByNameShowsOnlyTheMatchingControlAndItsFunction()
        {
            var assigner = TheAssigner();
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            var other = new EventAssignerControl(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(control, function.Id);

            var output = Type(assigner, "LCons -n " + control.Name);

            Assert.Contains("Got 1 results.", output);
            Assert.Contains(control.Name, output);
            Assert.Contains(function.Name, output);
            Assert.DoesNotContain(other.Name, output);
        }

        [Fact]
        public void ListingFunctionsByNameShowsOnlyTheMatchingFunctionInFull()
        {
            var assigner = TheAssigner();
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var other = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);

            var output = Type(assigner, "LFuncs -n " + function.Name);

            Assert.Contains("Got 1 results.", output);
            Assert.Contains("Name: \"" + function.Name + "\"", output);
            Assert.DoesNotContain(other.Name, output);
        }
    }
}
