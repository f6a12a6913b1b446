/*
 * Converts between the modifier bits of a JUCE int (1 Shift, 2 Ctrl, 4 Alt, 8 Windows) and USB HID
 * modifier flags. Going to HID, each set bit sets only the left-hand key; going back, either the
 * left or the right key sets the one JUCE bit, so a right-hand modifier round-trips as the left
 * one.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik
{
  /// <summary>
  /// Converts JUCE modifier keys into USB HID modifier keys.
  /// </summary>
  public static class JuceModifierKeysToUsbHidModifierKeys
  {
    public static HidKeyboardModifierKeys GetUsbHidModifiersFromJuceModifiers(int juceModifiers)
    {
      // Starts with no flags, so 0 returns no modifiers and bits above 8 are ignored; for example
      // 5 gives LShift and LAlt.
      HidKeyboardModifierKeys hidKeyboardModifiers = default;

      if ((juceModifiers & 1) != 0) // Shift
      {
        hidKeyboardModifiers |= HidKeyboardModifierKeys.LShift;
      }

      if ((juceModifiers & 2) != 0) // Ctrl
      {
        hidKeyboardModifiers |= HidKeyboardModifierKeys.LCtrl;
      }

      if ((juceModifiers & 4) != 0) // Alt
      {
        hidKeyboardModifiers |= HidKeyboardModifierKeys.LAlt;
      }

      if ((juceModifiers & 8) != 0) // Windows
      {
        hidKeyboardModifiers |= HidKeyboardModifierKeys.LSuper;
      }

      return hidKeyboardModifiers;
    }

    public static int GetJuceModifiersFromUsbHidModifiers(HidKeyboardModifierKeys hidKeyboardModifiers)
    {
      int juceModifiers = 0;

      // The enum is cast to int so each flag is tested on its own; RShift alone yields 1, which
      // maps back to LShift.
      if ((((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.LShift) != 0)
          || (((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.RShift) != 0)) // Shift
      {
        juceModifiers |= 1;
      }

      if ((((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.LCtrl) != 0)
          || (((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.RCtrl) != 0)) // Ctrl
      {
        juceModifiers |= 2;
      }

      if ((((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.LAlt) != 0)
          || (((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.RAlt) != 0)) // Alt
      {
        juceModifiers |= 4;
      }

      if ((((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.LSuper) != 0)
          || (((int) hidKeyboardModifiers & (int) HidKeyboardModifierKeys.RSuper) != 0)) // Windows
      {
        juceModifiers |= 8;
      }

      return juceModifiers;
    }
  }
}
