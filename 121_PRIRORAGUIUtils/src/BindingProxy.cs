/*
 * Holds one object in the Data dependency property of a Freezable; CreateInstanceCore returns a
 * new, empty proxy whenever WPF needs a fresh instance, such as when cloning.
 */
using System.Windows;

namespace PRIRORA.GUIUtils
{
  public class BindingProxy : Freezable
  {
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

    protected override Freezable CreateInstanceCore()
    {
      return new BindingProxy();
    }

    public object Data
    {
      get { return GetValue(DataProperty); }
      set { SetValue(DataProperty, value); }
    }
  }
}
