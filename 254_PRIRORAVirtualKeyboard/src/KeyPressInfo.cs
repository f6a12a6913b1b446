/*
 * Holds one key and the modifier keys held with it, as an immutable value whose text form puts the
 * modifiers first.
 */
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
  public class KeyPressInfo
  {
    public KeyPressInfo(Key key)
    {
      Key = key;
      Modifiers = ModifierKeys.None;
    }


    public KeyPressInfo(Key key, ModifierKeys modifierKeys)
    {
      Key = key;
      Modifiers = modifierKeys;
    }


    public Key Key { get; private set; }


    public ModifierKeys Modifiers { get; private set; }


    public override string ToString()
    {
      // With modifiers the text reads like "Shift + A"; with none it is just the key name.
      var s = Key.ToString();
      if (Modifiers != ModifierKeys.None)
      {
        s = Modifiers + " + " + s;
      }

      return s;
    }
  }
}
