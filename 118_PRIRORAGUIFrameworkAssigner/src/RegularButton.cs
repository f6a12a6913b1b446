using System.Windows;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
  /// <summary>
  ///   The main view of the RegularButtonProject. Defines and implements "The Regular Button" - one of the standard
  ///   examples from the AssignerFramework.
  /// </summary>
  public class RegularButton : LedSwitchButtonView
  {
    /// <summary>
    ///   Identifies the <see cref="InputValidChanged" /> routed event.
    /// </summary>
    public static readonly RoutedEvent InputValidChangedEvent =
      EventManager.RegisterRoutedEvent("InputValidChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler),
        typeof (RegularButton));

    public RegularButton()
    {
      // The own view model is assigned before the handler is attached, so this assignment leaves
      // ViewModelInjected false.
      DataContext = new LedSwitchAssignerControlViewModel();
      ViewModelInjected = false;
      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      // Any later DataContext change sets this, including one inherited from a parent element.
      // Nothing resets it to false.
      ViewModelInjected = true;
    }

    /// <summary>
    ///   Occurs when the validity of the input changes.
    /// </summary>
    public event RoutedEventHandler InputValidChanged
    {
      add { AddHandler(InputValidChangedEvent, value); }
      remove { RemoveHandler(InputValidChangedEvent, value); }
    }

    /// <summary>
    ///   Raises the <see cref="InputValidChanged" /> event.
    /// </summary>
    protected void RaiseInputValidChangedEvent()
    {
      RaiseEvent(new RoutedEventArgs(InputValidChangedEvent));
    }

    protected override void OnInputValidChanged(InputValidity validity)
    {
      // The validity value is not passed on. Handlers get plain routed event args, which bubble up
      // so an enclosing dialog can react.
      RaiseInputValidChangedEvent();
    }
  }
}
