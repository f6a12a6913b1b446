using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
  /// <summary>
  /// Turns the text a key sends into key presses: a character is the key (and shift) that types it
  /// on the keyboard layout; a name in braces is the key of that name, e.g. "{Back}" or "{Return}",
  /// and a brace character is written in braces, "{{}" and "{}}".
  /// </summary>
  public static class SendKeysParser
  {
    public static IEnumerable<KeyPressInfo> Parse(string text)
    {
      var pressInfos = new List<KeyPressInfo>();
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (c == '{')
        {
          // The closing brace is searched from the second character on, so "{}}" names '}'.
          int end = text.IndexOf('}', i + 2);
          if (end < 0)
          {
            throw new FormatException("Unclosed key name in \"" + text + "\"");
          }

          string name = text.Substring(i + 1, end - i - 1);
          pressInfos.Add(name.Length == 1 ? ForChar(name[0]) : new KeyPressInfo((Key)Enum.Parse(typeof(Key), name, true)));
          i = end;
        }
        else
        {
          pressInfos.Add(ForChar(c));
        }
      }

      // Characters no key types are left out.
      pressInfos.RemoveAll(pressInfo => pressInfo == null);
      return pressInfos;
    }

    private static KeyPressInfo ForChar(char c)
    {
      var pressInfo = KeyboardLayout.Instance.GetKeyGestureForChar(c);
      if (pressInfo != null)
      {
        return pressInfo;
      }

      if (c >= 'a' && c <= 'z')
      {
        return new KeyPressInfo(Key.A + (c - 'a'));
      }

      if (c >= 'A' && c <= 'Z')
      {
        return new KeyPressInfo(Key.A + (c - 'A'), ModifierKeys.Shift);
      }

      if (c >= '0' && c <= '9')
      {
        return new KeyPressInfo(Key.D0 + (c - '0'));
      }

      switch (c)
      {
        case '\r':
        case '\n':
          return new KeyPressInfo(Key.Return);
        case '\t':
          return new KeyPressInfo(Key.Tab);
        default:
          return null;
      }
    }
  }
}
