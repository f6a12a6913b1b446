/*
 * Framework element that hosts an arbitrary list of Visual children in a VisualCollection and
 * reports them to WPF through VisualChildrenCount and GetVisualChild, so they are rendered and
 * hit-tested. Subclasses manage the list through the protected add, remove, clear and replace
 * methods. It overrides neither MeasureOverride nor ArrangeOverride.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics.Contracts;

namespace PRIRORA.GUIUtils.HelperClasses
{
    /// <summary>
    /// Provides a visual container for a set of visual elements.
    /// </summary>
    public class VisualContainer : FrameworkElement
    {
        private readonly VisualCollection _children;

        public VisualContainer()
        {
            // Passing this element as the parent makes the collection attach each added visual as
            // its visual child.
            _children = new VisualCollection(this);
        }

        protected override int VisualChildrenCount => _children.Count;

        protected override Visual GetVisualChild(int index)
        {
            if ((index < 0) || (index >= _children.Count))
                throw new ArgumentOutOfRangeException(nameof(index), "Invalid child index");
            return _children[index];
        }

        protected void AddChild(Visual child)
        {
            // The Contains check keeps duplicates out; adding a visual that already has a
            // different parent still throws from VisualCollection.
            if (! _children.Contains(child))
            {
                _children.Add(child);
            }
        }

        protected void RemoveChild(Visual child)
        {
            if (_children.Contains(child))
            {
                _children.Remove(child);
            }
        }

        protected void ClearChildren()
        {
            _children.Clear();
        }

        protected void ReplaceChildren(Visual[] children)
        {
            _children.Clear();

            // A null array simply leaves the container empty.
            if (children != null)
            {
                foreach (Visual child in children)
                {
                    _children.Add(child);
                }
            }
        }

        protected void ReplaceChild(Visual orig, Visual replacement)
        {
            if (_children.Contains(orig))
            {
                _children.Remove(orig);
            }

            // The replacement is appended at the end even when orig was absent, so orig's position
            // in the order is not kept.
            _children.Add(replacement);
        }
    }
}
