/*
 * Holds shared ComponentResourceKey values for styles on text blocks, items controls and
 * rectangles, so that XAML and code can look up the same styles. Each key pairs a target type with
 * a string id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace PRIRORA.GUIFramework.Assigner
{
  public static class Theming
  {
    /// <summary>
    /// A lookup with this key finds a resource defined under the same type and id, because keys
    /// with equal type and id compare equal.
    /// </summary>
    public static ResourceKey ReassignRowTextBlockStyleKey = new ComponentResourceKey(typeof (TextBlock), "ReassignRowTextBlockStyle");
    public static ResourceKey ReassignColumnTextBlockStyleKey = new ComponentResourceKey(typeof (TextBlock), "ReassignColumnTextBlockStyle");
    public static ResourceKey ReassignRowXPointStyleKey = new ComponentResourceKey(typeof(ItemsControl), "ReassignRowXPointStyle");
    public static ResourceKey ReassignColumnBgndStyleKey = new ComponentResourceKey(typeof(ItemsControl), "ReassignColumnBgndStyle");
    public static ResourceKey ReassignRowRectStyleKey = new ComponentResourceKey(typeof(Rectangle), "ReassignRowRectStyle");
    public static ResourceKey ReassignPresetsItemsStyleKey = new ComponentResourceKey(typeof(ItemsControl), "ReassignPresetsItemsStyle");
  }
}
