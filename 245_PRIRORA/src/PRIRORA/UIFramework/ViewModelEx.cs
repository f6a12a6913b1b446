/*
 * Defines an attached ViewModel property for WPF elements and ties the view model to the element's
 * Loaded and Unloaded events. Handlers are attached when an element first gains a view model and
 * detached when it loses one. Loading then calls ReplaceDomainAndAddCommand on the view model and
 * unloading calls ShowPackageAndAddCommand.
 */
using System.Windows;

namespace PRIRORA.UIFramework
{
	public class ViewModelEx
	{
		public ViewModelEx()
		{
		}

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.RegisterAttached("ViewModel", typeof(ViewModel), typeof(ViewModelEx), new PropertyMetadata(OnViewModelChanged));

		public static ViewModel GetViewModel(DependencyObject sender)
		{
			return (ViewModel)sender.GetValue(ViewModelProperty);
		}

		public static void SetViewModel(DependencyObject sender, ViewModel viewModel)
		{
			sender.SetValue(ViewModelProperty, viewModel);
		}

		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			// The cast throws if the property is set on a DependencyObject that is not a
			// FrameworkElement.
			var element = (FrameworkElement)d;
			if (args.OldValue == null && args.NewValue != null)
			{
				element.Loaded += OnElementLoaded;
				element.Unloaded += OnElementUnloaded;
			}

			if (args.OldValue != null && args.NewValue == null)
			{
				element.Loaded -= OnElementLoaded;
				element.Unloaded -= OnElementUnloaded;
			}

			// An element that is already loaded gets no further Loaded event, so a swap here calls
			// the old view model first and then the new one directly.
			if (element.IsLoaded)
			{
				if (args.OldValue != null)
				{
					((ViewModel)args.OldValue).ShowPackageAndAddCommand(element);
				}
				if (args.NewValue != null)
				{
					((ViewModel)args.NewValue).ReplaceDomainAndAddCommand(element);
				}
			}
		}

		private static void OnElementLoaded(object sender, RoutedEventArgs args)
		{
			var element = (FrameworkElement)sender;
			GetViewModel(element).ReplaceDomainAndAddCommand(element);
		}

		private static void OnElementUnloaded(object sender, RoutedEventArgs args)
		{
			var element = (FrameworkElement)sender;
			GetViewModel(element).ShowPackageAndAddCommand(element);
		}
	}
}
