/*
 * MultiGroupUserControl holds a SelectedGroup number that starts at 1. When the value changes, WPF
 * calls OnSelectedGroupPropertyChanged, which passes the new value to the virtual SetGroup and
 * then raises the bubbling SelectedGroupChanged routed event with this control as its source.
 * Because the base SetGroup throws, a derived class must override it before SelectedGroup changes.
 * The default value of 1 alone never triggers the callback.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.FrontPanel.Shared.Controls
{
  public class MultiGroupUserControl : UserControl
  {

    public MultiGroupUserControl()
    {

    }

    /// <summary>
    /// The change callback runs only when the effective value actually changes, so setting
    /// SelectedGroup to its current value does nothing.
    /// </summary>
    public static readonly DependencyProperty SelectedGroupProperty = DependencyProperty.Register("SelectedGroup", typeof(int), typeof(MultiGroupUserControl), new PropertyMetadata(1, OnSelectedGroupPropertyChanged));

    public static readonly RoutedEvent SelectedGroupChangedEvent = EventManager.RegisterRoutedEvent("SelectedGroupChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiGroupUserControl));

    public int SelectedGroup
    {
      get { return (int)GetValue(SelectedGroupProperty); }
      set { SetValue(SelectedGroupProperty, value); }
    }

    private static void OnSelectedGroupPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      MultiGroupUserControl thisObj = (MultiGroupUserControl)source;

      thisObj.DisposeMethod(e);
    }

    private void DisposeMethod(DependencyPropertyChangedEventArgs eventArgs)
    {
      int grp = (int)eventArgs.NewValue;

      // SetGroup runs before the event, so listeners see the group already applied. If SetGroup
      // throws, SortPage is never reached and no event is raised.
      SetGroup(grp);
      SortPage();
    }

    public event RoutedEventHandler SelectedGroupChanged
    {
      add { AddHandler(SelectedGroupChangedEvent, value); }
      remove { RemoveHandler(SelectedGroupChangedEvent, value); }
    }

    private void SortPage()
    {
      RoutedEventArgs newEventArgs = new RoutedEventArgs(MultiGroupUserControl.SelectedGroupChangedEvent);
      // Setting Source to this makes handlers further up the tree see this control as the origin
      // of the bubbling event.
      newEventArgs.Source = this;
      RaiseEvent(newEventArgs);
    }

    protected virtual void SetGroup(int index)
    {
      // This exception is reached on the first real change of SelectedGroup in any subclass that
      // does not override SetGroup.
      throw new System.NotImplementedException("MultiGroupUserControl SetGroup() needs to be overridden and implemented in derived class");
    }
  }
}
