using System;
using System.Linq;
using System.Windows.Input;
using PRIRORA.VirtualKeyboard;
using Xunit;

namespace PRIRORA.Tests.VirtualKeyboard
{
    /// <summary>
    /// The text a key sends, turned into the key presses SendKeys raises (no window needed).
    /// </summary>
    public class SendKeysParserTests
    {
        [Fact]
        public void TextBecomesTheKeysAndShiftsThatTypeIt()
        {
            var presses = SendKeysParser.Parse("a{Back}B!{{}7").Select(p => Tuple.Create(p.Key, p.Modifiers)).ToArray();

            Assert.Equal(new[]
            {
                Tuple.Create(Key.A, ModifierKeys.None), Tuple.Create(Key.Back, ModifierKeys.None),
                Tuple.Create(Key.B, ModifierKeys.Shift), Tuple.Create(Key.D1, ModifierKeys.Shift),
                Tuple.Create(Key.Oem4, ModifierKeys.Shift), Tuple.Create(Key.D7, ModifierKeys.None),
            }, presses);
        }

        [Fact]
        public void LayoutGivesBackTheCharacterOfEachShiftedKey()
        {
            foreach (char c in "<>?:{}|~\"_+ ")
            {
                var press = KeyboardLayout.Instance.GetKeyGestureForChar(c);
                Assert.Equal(c.ToString(), KeyboardLayout.Instance.GetInputForGesture(press));
            }

            // Letters are not in the layout: the key's own name stands for them.
            Assert.Null(KeyboardLayout.Instance.GetKeyGestureForChar('q'));
            Assert.Equal("", KeyboardLayout.Instance.GetInputForGesture(new KeyPressInfo(Key.Q)));
        }

        [Fact]
        public void UnclosedOrUnknownKeyNamesAreRefused()
        {
            Assert.Throws<FormatException>(() => SendKeysParser.Parse("{Back").ToList());
            Assert.Throws<ArgumentException>(() => SendKeysParser.Parse("{NoSuchKey}").ToList());
        }
    }
}

namespace PRIRORA.Tests.VirtualKeyboard
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.VirtualKeyboard.Data;
    using TheAssigner = PRIRORA.AssignerLib.Assigner;

    public class KeyboardWindowViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void InputLanguageFollowsItsFunction()
        {
            lock (typeof(TheAssigner))
            {
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            }

            var language = new ReadonlyStringAssignerFunction("KeyboardInputLanguage.254", AssignerRegularity.PerConsole, 0, 0, "en-GB");
            var viewModel = new KeyboardWindowViewModel(new NetworkFunctionId(language.Id));
            string shown = null;
            viewModel.KeyboardInputLanguageCulture.StringDisplayChanged += (s, e) => shown = e.TxtValue;

            Assert.Equal("en-GB", viewModel.KeyboardInputLanguageCulture.StringValue);
            language.SendValue("de-DE");
            Assert.Equal("de-DE", shown);
        }
    }
}
