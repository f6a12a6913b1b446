using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Data;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreen
{
    /// <summary>
    /// The small screen's soft key panels loaded in an assigner scope: the names and indices their
    /// controls are built under, which the console's control assignments are looked up by. (The
    /// panels with real-value controls, talkback and channel inputs and the auto-mix band, build
    /// UIFramework's RealValueViewModel, which needs WPF at run time, so they are not run here.)
    /// </summary>
    public class SmallScreenTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".201." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix)
        {
            var unused = s_assigner.Value;
            return new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };
        }

        [Fact]
        public void Keypad_buttons_bind_the_ten_keys_under_one_name_with_indices_one_to_ten()
        {
            var prefix = Unique("Kp");
            var keypad = new KeypadButtonsViewModel();
            keypad.LoadInScope(Scope(prefix));

            Assert.Equal(10, keypad.KeypadButtons.Length);
            for (var i = 0; i < 10; i++)
            {
                Assert.Equal(prefix + "KeypadButton.Switch", keypad.KeypadButtons[i].ControlId.Name);
                Assert.Equal(i + 1, keypad.KeypadButtons[i].ControlId.Index);
            }
        }

        [Fact]
        public void User_buttons_bind_the_ten_keys_under_their_own_name_with_indices_one_to_ten()
        {
            var prefix = Unique("Ub");
            var buttons = new UserButtonsViewModel();
            buttons.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "UserButton.Switch", buttons.UserButtons[0].ControlId.Name);
            Assert.Equal(1, buttons.UserButtons[0].ControlId.Index);
            Assert.Equal(10, buttons.UserButtons[9].ControlId.Index);
        }
    }
}
