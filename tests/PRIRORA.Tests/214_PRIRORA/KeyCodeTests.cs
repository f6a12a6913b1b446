using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class KeyCodeTests
    {
        [Fact]
        public void PcScanCodeMapsToHidKeyAndBack()
        {
            Assert.True(ScanCodeToHidKeyCode.GetHidKeyCodeFromPcScanCode(0x1e, out var key));
            Assert.Equal(HidKeyboardKeyCode.A, key);
            Assert.True(ScanCodeToHidKeyCode.GetPcScanCodeFromHidKeyCode(HidKeyboardKeyCode.A, out int scanCode));
            Assert.Equal(0x1e, scanCode);
        }

        [Fact]
        public void MacKeyCodeMapsToHidKeyAndBack()
        {
            Assert.True(ScanCodeToHidKeyCode.GetHidKeyCodeFromMacScanCode(0x00, out var key));
            Assert.Equal(HidKeyboardKeyCode.A, key);
            Assert.True(ScanCodeToHidKeyCode.GetMacScanCodeFromHidKeyCode(HidKeyboardKeyCode.F20, out int macCode));
            Assert.Equal(0x5a, macCode);
        }

        [Fact]
        public void ExtendedPcCodesAreTheRightHandKeys()
        {
            ScanCodeToHidKeyCode.GetHidKeyCodeFromPcScanCode(0x1d, out var left);
            ScanCodeToHidKeyCode.GetHidKeyCodeFromPcScanCode(0x9d, out var right);
            ScanCodeToHidKeyCode.GetHidKeyCodeFromPcScanCode(0xb8, out var rightAlt);
            Assert.Equal(HidKeyboardKeyCode.LeftControl, left);
            Assert.Equal(HidKeyboardKeyCode.RightControl, right);
            Assert.Equal(HidKeyboardKeyCode.RightAlt, rightAlt);
        }

        [Fact]
        public void UnknownCodesFailWithNone()
        {
            Assert.False(ScanCodeToHidKeyCode.GetHidKeyCodeFromPcScanCode(0x7fff, out var pcKey));
            Assert.Equal(HidKeyboardKeyCode.None, pcKey);
            Assert.False(ScanCodeToHidKeyCode.GetHidKeyCodeFromMacScanCode(0x3f, out var macKey));
            Assert.Equal(HidKeyboardKeyCode.None, macKey);
        }

        [Fact]
        public void JuceModifiersMapToLeftHandHidModifiers()
        {
            var hid = JuceModifierKeysToUsbHidModifierKeys.GetUsbHidModifiersFromJuceModifiers(0b0101);
            Assert.Equal(HidKeyboardModifierKeys.LShift | HidKeyboardModifierKeys.LAlt, hid);
        }

        [Fact]
        public void RightHandHidModifiersMapToTheSameJuceBits()
        {
            int juce = JuceModifierKeysToUsbHidModifierKeys.GetJuceModifiersFromUsbHidModifiers(
                HidKeyboardModifierKeys.RShift | HidKeyboardModifierKeys.RCtrl | HidKeyboardModifierKeys.RSuper);
            Assert.Equal(1 | 2 | 8, juce);
        }
    }
}
