/*
 * Attached ScopeLoadable property that hands an element's assigner scope to an
 * ILoadsInAssignerScope object. When a non-null value is set, LoadInScope runs at once if the
 * element is already loaded. Otherwise it runs on the element's first Loaded event, using whatever
 * value is attached at that moment. The nested Converter lets bindings pass only objects of that
 * interface into the property.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public class AssignerScopeLoader
    {

        public static readonly DependencyProperty ScopeLoadableProperty =
            DependencyProperty.RegisterAttached("ScopeLoadable", typeof(ILoadsInAssignerScope),
                typeof(AssignerScopeLoader), new PropertyMetadata(null, OnScopeLoadableChanged));

        public static void SetScopeLoadable(DependencyObject element, ILoadsInAssignerScope value)
        {
            element.SetValue(ScopeLoadableProperty, value);
        }

        public static ILoadsInAssignerScope GetScopeLoadable(DependencyObject element)
        {
            return (ILoadsInAssignerScope)element.GetValue(ScopeLoadableProperty);
        }

        private static void OnScopeLoadableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (GetScopeLoadable(d) == null)
                return;
            // A target that is not a FrameworkElement throws, since the Loaded event and IsLoaded
            // flag used here belong to FrameworkElement.
            var f = d as FrameworkElement;
            if (f == null)
                throw new InvalidOperationException("Target must be a FrameworkElement in order to be loaded");
            if (f.IsLoaded)
                UpdateViewModel(f);
            else
            {
                // Removing before adding keeps a single handler when the value is set several
                // times before load, so LoadInScope is called once with the latest value.
                f.Loaded -= OnElementLoaded;
                f.Loaded += OnElementLoaded;
            }
        }

        private static void UpdateViewModel(FrameworkElement element)
        {
            var loadable = GetScopeLoadable(element);
            if (loadable != null)
                loadable.LoadInScope(Scope.GetAssignerScope(element));
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs eventArgs)
        {
            var element = (FrameworkElement)sender;
            // One-shot: later reloads do not call LoadInScope again unless the property is set
            // anew.
            element.Loaded -= OnElementLoaded;
            UpdateViewModel(element);
        }

        public class Converter : IValueConverter
        {
            private static readonly Converter _instance = new Converter();

            public static Converter Instance
            {
                get { return _instance; }
            }

            object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Any other target type gets UnsetValue; a value not of the interface becomes
                // null, which OnScopeLoadableChanged ignores.
                if (targetType != typeof(ILoadsInAssignerScope))
                    return DependencyProperty.UnsetValue;

                return value as ILoadsInAssignerScope;
            }

            object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Binding back to the source is never supported.
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
