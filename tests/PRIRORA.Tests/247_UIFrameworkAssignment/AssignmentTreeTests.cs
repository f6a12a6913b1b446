using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.UIFrameworkAssignment
{
    /// <summary>
    /// The part's classes are internal: the tests reach them by name, as the part's own code joins them.
    /// </summary>
    public class AssignmentTreeTests
    {
        private static readonly Assembly Part = Assembly.Load("UIFramework.Assignment");

        private static int s_next;

        private static string Unique(string name) => name + ".247." + Interlocked.Increment(ref s_next);

        private static Type T(string name) => Part.GetType("UIFramework.Assignment." + name, true);

        private static object New(string type, params object[] args) =>
            Activator.CreateInstance(T(type), BindingFlags.Public | BindingFlags.Instance, null, args, null);

        private static object Call(string type, string method, params object[] args)
        {
            try
            {
                return T(type).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        [Fact]
        public void ScopeNamesControlsWithItsPrefixAndFunctionsWithout()
        {
            var scope = new AssignerScope { NamePrefix = "Strip1.", Regularity = AssignerRegularity.PerConsole, Regular = 2, Index = 3 };

            var control = (ControlId)Call("AssignerScopeExtensions", "CreateControlId", scope, "Fader");
            var function = (NetworkFunctionId)Call("AssignerScopeExtensions", "CreateFunctionId", scope, "Gain", AssignerFunctionLocation.AudioServer);
            var group = (ControlGroupId)Call("AssignerScopeExtensions", "CreateControlGroupId", scope, "");

            Assert.Equal("Strip1.Fader", control.Name);
            Assert.Equal(2, control.Regular);
            Assert.Equal(3, control.Index);
            Assert.Equal("Gain", function.Name);
            Assert.Equal(AssignerFunctionLocation.AudioServer, function.Location);
            Assert.Equal("Strip1.", group.Name);
        }

        /// <summary>The trees the part builds: group, leaf, how a child is added, and the walk that fills the groups.</summary>
        [Theory]
        [InlineData("GroupNode", "TerminalNode", "AddChild", "NodeTreeExtensions", "AddChildrenTo")]
        [InlineData("ControlGroupNode", "ControlNode", "AddChild", "AssignmentNodeExtensions", "Populate")]
        [InlineData("ControlGroupLineContext", "ControlLineContext", "SaveReference", "LineContextExtensions", "AddChildrenToGroups")]
        [InlineData("AssignerGroupNode", "AssignerTerminalNode", "AddChild", "AssignerNodeExtensions", "BuildGroups")]
        [InlineData("AssignerGroupEntry", "AssignerCommandEntry", "AddChild", "AssignerGroupEntryExtensions", "Populate")]
        public void TreeFillsNestedControlAndFunctionGroupsInStep(string group, string leaf, string add, string walk, string fill)
        {
            var fader = new ControlId(Unique("Fader"), AssignerRegularity.PerConsole, 0, 0);
            var mute = new ControlId(Unique("Mute"), AssignerRegularity.PerConsole, 0, 0);
            var knob = new ControlId(Unique("Knob"), AssignerRegularity.PerConsole, 0, 0);
            var gain = new NetworkFunctionId(Unique("Gain"), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            var pan = new NetworkFunctionId(Unique("Pan"), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            var innerControls = new ControlGroupId(Unique("InnerCG"), AssignerRegularity.PerConsole, 0, 0);
            var innerFunctions = new FunctionGroupId(Unique("InnerFG"), AssignerRegularity.PerConsole, 0, 0);

            var root = New(group, new ControlGroupId(Unique("RootCG"), AssignerRegularity.PerConsole, 0, 0), null);
            var inner = New(group, innerControls, innerFunctions);
            var addChild = T(group).GetMethod(add);
            addChild.Invoke(root, new[] { New(leaf, fader, gain) });
            addChild.Invoke(root, new[] { New(leaf, mute, null) });
            addChild.Invoke(root, new[] { inner });
            addChild.Invoke(inner, new[] { New(leaf, knob, pan) });

            var controlGroup = new ControlGroup(Unique("CG"), AssignerRegularity.PerConsole, 0, 0);
            var functionGroup = new FunctionGroup(Unique("FG"), AssignerRegularity.PerConsole, 0, 0);
            Call(walk, fill, root, controlGroup, functionGroup);

            Assert.Equal(new[] { fader, mute }, controlGroup.GetControlIds());
            // A control with no function keeps its place with the no-function id.
            Assert.Equal(new FunctionId[] { gain, GroupBuilder.NoFunctionId }, functionGroup.GetFunctionIds().ToArray());
            Assert.Equal(new[] { innerControls }, controlGroup.GetContainedControlGroupIds());
            Assert.Equal(new[] { innerFunctions }, functionGroup.GetContainedFunctionGroupIds());
            Assert.Equal(new[] { knob }, Singleton<GroupManager>.Instance.FindControlGroup(innerControls).GetControlIds());
            Assert.Equal(new FunctionId[] { pan }, Singleton<GroupManager>.Instance.FindFunctionGroup(innerFunctions).GetFunctionIds().ToArray());
        }

        [Fact]
        public void DisposedGroupNodeRefusesItsChildren()
        {
            var group = (IDisposable)New("ControlGroupNode", new ControlGroupId(Unique("CG"), AssignerRegularity.PerConsole, 0, 0), null);
            group.Dispose();

            var e = Assert.Throws<TargetInvocationException>(() => T("ControlGroupNode").GetProperty("Children").GetValue(group));
            Assert.IsType<ObjectDisposedException>(e.InnerException);
        }
    }
}
