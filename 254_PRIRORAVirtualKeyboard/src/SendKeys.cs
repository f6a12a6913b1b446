/*
 * Simulates typing into a WPF element by raising keyboard and text routed events on it directly. A
 * string is parsed into key presses. Each press raises preview and normal key-down events, then
 * text input taken from the keyboard layout, then preview and normal key-up events, all on the
 * same element. Presses with modifiers use the shared synthetic keyboard device so that handlers
 * see those modifiers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
  public static class SendKeys
  {
    public static void Send(this UIElement element, string text)
    {
      var pressInfos = SendKeysParser.Parse(text);
      foreach (var pressInfo in pressInfos)
      {
        element.Send(pressInfo.Key, pressInfo.Modifiers);
      }
    }

    public static void Send(this UIElement element, Key key, ModifierKeys modifiers = ModifierKeys.None)
    {
      KeyboardDevice device = InputManager.Current.PrimaryKeyboardDevice;
      if (modifiers != ModifierKeys.None)
      {
        // The shared synthetic device keeps the modifiers set here after the call returns; presses
        // without modifiers use the primary device.
        var syntheticDevice = global::VirtualKeyboard.SyntheticKeyboardDevice.Instance;
        syntheticDevice.Modifiers = modifiers;
        device = syntheticDevice;
      }

      SendKeyIntoElement(element, key, modifiers, device);
    }

    public static void SendInput(this UIElement element, string text)
    {
      var inputManager = InputManager.Current;
      InputDevice primaryKeyboardDevice = inputManager.PrimaryKeyboardDevice;
      var textComposition = new TextComposition(inputManager, element, text);

      var textInputEventArgs = new TextCompositionEventArgs(primaryKeyboardDevice, textComposition);
      // One args object is raised twice, so a preview handler that sets Handled also stops
      // ordinary TextInput handlers from running; the key events below share args the same way.
      textInputEventArgs.RoutedEvent = UIElement.PreviewTextInputEvent;
      element.RaiseEvent(textInputEventArgs);

      textInputEventArgs.RoutedEvent = UIElement.TextInputEvent;
      element.RaiseEvent(textInputEventArgs);
    }

    private static void SendKeyIntoElement(UIElement element, Key key, ModifierKeys modifiers, KeyboardDevice device)
    {
      var presentationSource = PresentationSource.FromVisual(element);
      var tickCount = Environment.TickCount;

      var eventArgs = new KeyEventArgs(device, presentationSource, tickCount, key);
      eventArgs.RoutedEvent = Keyboard.PreviewKeyDownEvent;
      element.RaiseEvent(eventArgs);

      eventArgs.RoutedEvent = Keyboard.KeyDownEvent;
      element.RaiseEvent(eventArgs);

      // Text input comes between key-down and key-up, as with physical typing.
      AddCommand(element, key, modifiers, device);

      eventArgs.RoutedEvent = Keyboard.PreviewKeyUpEvent;
      element.RaiseEvent(eventArgs);

      eventArgs.RoutedEvent = Keyboard.KeyUpEvent;
      element.RaiseEvent(eventArgs);
    }

    private static void AddCommand(UIElement element, Key key, ModifierKeys modifiers, KeyboardDevice device)
    {
      // Bail if accelerator
      if (modifiers.HasFlag(ModifierKeys.Control) || modifiers.HasFlag(ModifierKeys.Alt))
      {
        return;
      }

      var text = KeyboardLayout.Instance.GetInputForGesture(new KeyPressInfo(key, modifiers));

      if (text == "")
      {
        text = EvaluateInputForSpecialKey(key);
      }

      // Whitespace-only text, such as a space, is dropped.
      if (string.IsNullOrEmpty(text.Trim()))
      {
        return;
      }

      // Upper case only when Shift is the sole modifier, e.g. Shift+A gives "A"; no modifiers, or
      // Shift with Windows, give lower case.
      text = modifiers == ModifierKeys.Shift
        ? text.ToUpperInvariant()
        : text.ToLowerInvariant();

      SendInput(element, text);
    }

    private static string EvaluateInputForSpecialKey(Key key)
    {
      switch (key)
      {
        case Key.Back:
        case Key.Tab:
        case Key.Return:
        case Key.Escape:
        case Key.Space:
        case Key.PageUp:
        case Key.PageDown:
        case Key.End:
        case Key.Home:
        case Key.Left:
        case Key.Up:
        case Key.Right:
        case Key.Down:
        case Key.Insert:
        case Key.Delete:
          return ""; // Empty, because we cannot provide input, but want to suppress using Key.ToString!
      }

      // Any other key falls back to its invariant KeyConverter name.
      return new KeyConverter().ConvertToInvariantString(key);
    }
  }
}
