/*
 * Attached properties that configure how the on-screen keyboard treats a target element: a context
 * type that defaults to None, function specifiers for going to the previous and next control, an
 * IHasPrevNext owner, and a keyboard title. The getters cast the stored value back to its
 * registered type. When the title's value changes on a PriroraTextBox, a bubbling
 * KeyboardTitleChanged event is raised on that box, and CommonKeyboard listens for it there to
 * refresh its title bar.
 */
using PRIRORA.AssignerLib;
using PRIRORA.WpfCustomControls;
using System.Windows;

namespace PRIRORA.VirtualKeyboard
{
    public class Context : FrameworkElement
    {
        /// <summary>
        /// Defaults to None; CommonKeyboard collapses its prev/next buttons for every type other
        /// than PrevNext.
        /// </summary>
        public static readonly DependencyProperty BehaviourProperty =
            DependencyProperty.RegisterAttached("Behaviour",
                                                typeof(ContextType),
                                                typeof(Context),
                                                new(ContextType.None));

        /// <summary>
        /// Defaults to null with no change callback; CommonKeyboard treats null as having no
        /// assigner binding and falls back to direct navigation.
        /// </summary>
        public static readonly DependencyProperty GoToPreviousFunctionSpecifierProperty =
            DependencyProperty.RegisterAttached("GoToPreviousFunctionSpecifier",
                                                typeof(AssignerFunctionSpecifier),
                                                typeof(Context),
                                                new((PropertyChangedCallback)null));

        public static readonly DependencyProperty GoToNextFunctionSpecifierProperty =
            DependencyProperty.RegisterAttached("GoToNextFunctionSpecifier",
                                                typeof(AssignerFunctionSpecifier),
                                                typeof(Context),
                                                new((PropertyChangedCallback)null));

        /// <summary>
        /// Has no default value and no change callback, so only reads through
        /// GetControlThatHasPrevNext see it.
        /// </summary>
        public static readonly DependencyProperty ControlThatHasPrevNextProperty =
            DependencyProperty.RegisterAttached("ControlThatHasPrevNext",
                                                typeof(IHasPrevNext),
                                                typeof(Context),
                                                new((PropertyChangedCallback)null));

        public static void SetBehaviour(DependencyObject element, ContextType value)
        {
            element.SetValue(BehaviourProperty, value);
        }

        public static ContextType GetBehaviour(DependencyObject element)
        {
            return (ContextType)element.GetValue(BehaviourProperty);
        }

        public static void SetGoToPreviousFunctionSpecifier(DependencyObject element, AssignerFunctionSpecifier value)
        {
            element.SetValue(GoToPreviousFunctionSpecifierProperty, value);
        }

        public static AssignerFunctionSpecifier GetGoToPreviousFunctionSpecifier(DependencyObject element)
        {
            return (AssignerFunctionSpecifier)element.GetValue(GoToPreviousFunctionSpecifierProperty);
        }

        public static void SetGoToNextFunctionSpecifier(DependencyObject element, AssignerFunctionSpecifier value)
        {
            element.SetValue(GoToNextFunctionSpecifierProperty, value);
        }

        public static AssignerFunctionSpecifier GetGoToNextFunctionSpecifier(DependencyObject element)
        {
            return (AssignerFunctionSpecifier)element.GetValue(GoToNextFunctionSpecifierProperty);
        }

        public static void SetControlThatHasPrevNext(DependencyObject element, IHasPrevNext value)
        {
            element.SetValue(ControlThatHasPrevNextProperty, value);
        }

        public static IHasPrevNext GetControlThatHasPrevNext(DependencyObject element)
        {
            return (IHasPrevNext)element.GetValue(ControlThatHasPrevNextProperty);
        }

        #region Keyboard Title
        /// <summary>
        /// Defaults to null. WPF calls the change callback only when the effective value actually
        /// changes, so setting the same title twice raises the event once.
        /// </summary>
        public static readonly DependencyProperty KeyboardTitleProperty =
            DependencyProperty.RegisterAttached("KeyboardTitle",
                                                    typeof(string),
                                                    typeof(Context),
                                                    new PropertyMetadata(null, OnKeyboardTitleChanged));

        /// <summary>
        /// Bubbles from the box that raised it, so ancestors of that box can also observe title
        /// changes.
        /// </summary>
        public static readonly RoutedEvent KeyboardTitleChangedEvent =
            EventManager.RegisterRoutedEvent("KeyboardTitleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Context));

        /// <summary>
        /// This instance wrapper registers on Context itself. The event is raised on the
        /// PriroraTextBox that carries the property, so listeners attach there, as CommonKeyboard
        /// does.
        /// </summary>
        public event RoutedEventHandler KeyboardTitleChanged
        {
            add { AddHandler(KeyboardTitleChangedEvent, value); }
            remove { RemoveHandler(KeyboardTitleChangedEvent, value); }
        }

        /// <summary>
        /// Only a PriroraTextBox raises the event. Setting the title on any other element changes
        /// the value but notifies no one.
        /// </summary>
        private static void OnKeyboardTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs d)
        {
            RoutedEvent routedEvent = KeyboardTitleChangedEvent;
            if (routedEvent != null)
            {
                PriroraTextBox priroraTextBox = sender as PriroraTextBox;
                if (priroraTextBox != null)
                {
                    // RaiseEvent sets the event's source to the box, and the handler in
                    // CommonKeyboard then re-reads the title from its target.
                    priroraTextBox.RaiseEvent(new(routedEvent));
                }
            }
        }

        public static void SetKeyboardTitle(DependencyObject element, string value)
        {
            element.SetValue(KeyboardTitleProperty, value);
        }

        /// <summary>
        /// Returns null when unset, and CommonKeyboard then shows its fallback title.
        /// </summary>
        public static string GetKeyboardTitle(DependencyObject element)
        {
            return (string)element.GetValue(KeyboardTitleProperty);
        }
        #endregion Keyboard Title
    }
}
