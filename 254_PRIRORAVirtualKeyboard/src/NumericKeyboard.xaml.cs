/*
 * Code-behind for two on-screen keypads. NumericKeyboard only raises the input-accepted event when
 * OK is pressed. NumericOnlyKeyboard adds two bubbling routed events, toggle sign and clear input,
 * which its buttons raise for a parent to handle. It also has two toggles that show whether the
 * target value is linked absolutely or relatively. The Abs and Rel buttons set the toggles and
 * pass the mode to the shared KeyboardWindow instance, while BuildView sets the toggles from a
 * caller's mode without passing it on.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;

namespace PRIRORA.VirtualKeyboard
{
  /// <summary>
  ///   Interaction logic for NumericKeyboard.xaml
  /// </summary>
  public partial class NumericKeyboard
  {
    public NumericKeyboard()
    {
      InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseInputAcceptedEvent();
    }
  }

  public partial class NumericOnlyKeyboard : KeyboardBase
  {
    /// <summary>
    /// Bubbling lets handlers on ancestor elements receive the event after it is raised on this
    /// keyboard.
    /// </summary>
    public static readonly RoutedEvent TogglePlusMinusEvent = EventManager.RegisterRoutedEvent(
      "TogglePlusMinus",
      RoutingStrategy.Bubble,
      typeof(RoutedEventHandler),
      typeof(CommonKeyboard));

    public static readonly RoutedEvent ClearInputEvent = EventManager.RegisterRoutedEvent(
      "ClearInput",
      RoutingStrategy.Bubble,
      typeof(RoutedEventHandler),
      typeof(CommonKeyboard));


    public NumericOnlyKeyboard()
    {
      InitializeComponent();
      // Starts in the absolute (simple) view until BuildView or a button changes it.
      ShowingSimpleInput.Checked = true;
    }

    public event RoutedEventHandler TogglePlusMinus
    {
      add => AddHandler(TogglePlusMinusEvent, value);
      remove => RemoveHandler(TogglePlusMinusEvent, value);
    }

    // Raise the TogglePlusMinusEvent routed event,
    // for RoutingStrategy.Bubble, this will be raised directly
    // on this object.
    private void RaiseTogglePlusMinusEvent()
    {
      RaiseEvent(new RoutedEventArgs(TogglePlusMinusEvent));
    }

    public event RoutedEventHandler ClearInput
    {
      add => AddHandler(ClearInputEvent, value);
      remove => RemoveHandler(ClearInputEvent, value);
    }

    // Raise the ClearInputEvent routed event,
    // for RoutingStrategy.Bubble, this will be raised directly
    // on this object.
    private void RaiseClearInputEvent()
    {
      RaiseEvent(new RoutedEventArgs(ClearInputEvent));
    }

    /// <summary>
    /// Both toggles are set here so exactly one stays checked whatever SetTargetRealValueMode does.
    /// </summary>
    private void AbsButton_Click(object sender, RoutedEventArgs e)
    {
      ShowingSimpleInput.Checked = true;
      ShowingComplexInput.Checked = false;

      KeyboardWindow.Instance.SetTargetRealValueMode(RealValueLinkingMode.Absolute);
    }

    private void RelButton_Click(object sender, RoutedEventArgs e)
    {
      ShowingSimpleInput.Checked = false;
      ShowingComplexInput.Checked = true;

      // Mirrors AbsButton_Click with the toggles reversed.
      KeyboardWindow.Instance.SetTargetRealValueMode(RealValueLinkingMode.Relative);
    }

    private void TogglePlusMinus_Click(object sender, RoutedEventArgs e)
    {
      RaiseTogglePlusMinusEvent();
    }

    private void ClearInput_Click(object sender, RoutedEventArgs e)
    {
      RaiseClearInputEvent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseInputAcceptedEvent();
    }

    internal void BuildView(RealValueLinkingMode mode)
    {
      // Each toggle is checked only for its own mode, so a value that is neither Absolute nor
      // Relative leaves both unchecked.
      ShowingSimpleInput.Checked = mode == RealValueLinkingMode.Absolute;
      ShowingComplexInput.Checked = mode == RealValueLinkingMode.Relative;
    }
  }
}
