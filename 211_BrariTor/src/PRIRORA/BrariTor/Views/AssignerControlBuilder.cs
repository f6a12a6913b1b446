/*
 * Attaching CtrlName to an element makes it ask its view model to build an assigner control once
 * the element loads. Each change of the attached value creates a builder that hooks the element's
 * Loaded event, and the handler reference keeps that builder alive. On load the builder unhooks
 * itself and checks that the DataContext implements IBuildsAssignerControl and that a name is
 * present. It then passes the element's assigner scope and the name to BuildAssignerControl,
 * tracing any failed step.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public class AssignerControlBuilder : DependencyObject
    {
        private FrameworkElement _element;

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("BrariTor.Views.AssignerControlBuilder");

        #region CtrlNameProperty

        public static readonly DependencyProperty CtrlNameProperty =
            DependencyProperty.RegisterAttached("CtrlName", typeof (string), typeof (AssignerControlBuilder),
                new PropertyMetadata(string.Empty, CtrlNamePropertyChanged));

        /// <summary>
        /// Setting a non-null element subscribes to its Loaded event; setting null does not
        /// unsubscribe, so Element_Loaded removes the handler before clearing it.
        /// </summary>
        public FrameworkElement Element
        {
            get { return _element; }
            set
            {
                _element = value;
                if (_element != null)
                    _element.Loaded += Element_Loaded;
            }
        }

        private static void CtrlNamePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var element = obj as FrameworkElement;
            if (element != null)
            {
                // The builder is not stored; it survives only through the Loaded subscription made
                // by the Element setter, and every value change adds another one.
                var builder = new AssignerControlBuilder {Element = element};
            }
        }

        public static void SetCtrlName(DependencyObject element, string value)
        {
            element.SetValue(CtrlNameProperty, value);
        }

        public static string GetCtrlName(DependencyObject element)
        {
            return (string) element.GetValue(CtrlNameProperty);
        }

        #endregion // CtrlNameProperty

        private void Element_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribing first makes the build run once even if the element loads again.
            Element.Loaded -= Element_Loaded;
            SetConfigureVm();

            // Drops the builder's reference to the element after the one-time build.
            Element = null;
        }

        private void SetConfigureVm()
        {
            // no designer support
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            var elem = Element;
            var dataContext = elem.DataContext;
            if (dataContext == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Element {0} has null DataContext", elem);
                return;
            }

            var builder = dataContext as IBuildsAssignerControl;
            if (builder == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Object at DataContext of attached element {0} is not {1}, but {2}", elem, typeof(IBuildsAssignerControl), dataContext.GetType());
                return;
            }

            // Reads the attached value current at load time, not the value that created this
            // builder.
            var tag = GetCtrlName(elem);
            if (tag == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Element has null attached CtrlName");
                return;
            }

            var assignerScope = Scope.GetAssignerScope(elem);

            if (!builder.BuildAssignerControl(assignerScope, tag))
                s_trace.TraceEvent(TraceEventType.Error, 0, "VM failed to be configured and get loaded");
        }
    }
}
