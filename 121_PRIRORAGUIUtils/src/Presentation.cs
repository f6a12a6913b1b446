using System;
using System.Windows;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// A Presentation class that allows to animate elements by associating a <see cref="TriggerContext"/> and controlling the Transitions between their states.
    /// </summary>
    public static class Presentation
    {
        /// <summary>
        /// A context for a ViewState-Element.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached("Context", typeof(TriggerContext), typeof(Presentation),
                new PropertyMetadata(null, OnContextChanged));

        public static void SetContext(DependencyObject element, TriggerContext value)
        {
            element.SetValue(ContextProperty, value);
        }

        public static TriggerContext GetContext(DependencyObject element)
        {
            return (TriggerContext) element.GetValue(ContextProperty);
        }

        /// <summary>
        /// Binds the new context to the element so the context can drive that element's state
        /// transitions.
        /// </summary>
        private static void OnContextChanged(DependencyObject     d,
                                          DependencyPropertyChangedEventArgs e)
        {
            var ctx = GetContext(d);
            // Clearing the context to null is allowed and does nothing further.
            if (ctx == null)
            {
                return;
            }

            if (d is FrameworkElement elementSubject)
            {
                ctx.Target = elementSubject;
            }
            else
            {
                // The value is reset before throwing so a non-FrameworkElement never keeps a
                // context; that reset re-enters here with null and returns at once.
                SetContext(d, null);
                throw new InvalidOperationException("Can only apply presenter to " + typeof(DependencyObject));
            }
        }

        /// <summary>
        /// Toggles the display state of a ViewState-Element between visible and non-visible.
        /// (used for sidebars or overlays with opacity animation) 
        /// </summary>
        /// <param name="element">The element to toggle state.</param>
        /// <param name="invoker">
        /// An optional element which may cause this toggle. It is passed on to the context.
        /// The default value of this element is null.
        /// </param> 
        /// <returns>true, if the element has a context; otherwise false.</returns>
        public static bool ToggleDisplayState(DependencyObject element, FrameworkElement invoker = null)
        {
            // Returns false instead of throwing, so callers can try elements that have no context
            // attached.
            var ctx = GetContext(element);

            if (ctx == null)
            {
                return false;
            }

            ctx.ToggleDisplayState(invoker);
            return true;
        }

        /// <summary>
        /// Ends the display of a ViewState-Element via its context.
        /// </summary>
        /// <param name="element">The ViewState-Element to be hidden.</param>
        /// <returns>true, if the element has a context; otherwise false.</returns>
        public static bool EndDisplay(DependencyObject element)
        {
            TriggerContext ctx = GetContext(element);
            if (ctx == null)
            {
                return false;
            }

            ctx.EndDisplay();
            return true;
        }
    }
}
