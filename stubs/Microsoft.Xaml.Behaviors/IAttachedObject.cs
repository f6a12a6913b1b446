// Stand-in for the attached-object contract of the XAML Behaviors library for WPF: built from its
// callers' use (GUIUtils' Trigger and TriggerCollection).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An object that can be attached to one DependencyObject at a time.</summary>
    public interface IAttachedObject
    {
        /// <summary>The object this one is attached to, or null.</summary>
        DependencyObject AssociatedObject { get; }

        /// <summary>Attaches to the given object.</summary>
        void Attach(DependencyObject dependencyObject);

        /// <summary>Detaches from the associated object.</summary>
        void Detach();
    }
}
