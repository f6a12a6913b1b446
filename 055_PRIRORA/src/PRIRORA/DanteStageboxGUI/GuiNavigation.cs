/*
 * Visual tree searches: FindChild goes depth-first down from a parent to the first descendant of
 * type T, optionally requiring a matching Name, and FindParent walks up to the nearest ancestor of
 * type T. Both return null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.DanteStageboxGUI
{
  public class GuiNavigation
  {
    public static T FindChild<T>( DependencyObject parent, string childName )
      where T : DependencyObject
    {
      if (parent == null) return null;

      T foundChild = null;

      int childrenCount = VisualTreeHelper.GetChildrenCount( parent );
      for (int i = 0; i < childrenCount; i++)
      {
            var child = VisualTreeHelper.GetChild(parent, i);
            T childType = child as T;
        // Only children that are not T are searched recursively. A T whose Name differs is skipped
        // without looking at its own descendants, so a matching T nested inside it is not found.
        if (childType == null)
        {
          foundChild = FindChild<T>( child, childName );

          if (foundChild != null) break;
        }
        else if (!string.IsNullOrEmpty( childName ))
        {
          // A T that is not a FrameworkElement has no Name to compare, so it is skipped when a
          // name is requested.
          FrameworkElement frameworkElement = child as FrameworkElement;

          if (frameworkElement == null || frameworkElement.Name != childName)
          {
            continue;
          }

          foundChild = (T) child;
          break;
        }
        else
        {
          foundChild = (T) child;
          break;
        }
      }

      return foundChild;
    }

    public static T FindParent<T>( DependencyObject child )
      where T : DependencyObject
    {
      DependencyObject parentObject = VisualTreeHelper.GetParent( child );

      if (parentObject == null) return null;

      T parent = parentObject as T;

      // The search climbs one parent per call and returns null at the top of the tree.
      return parent ?? FindParent<T>( parentObject );
    }
  }
}
