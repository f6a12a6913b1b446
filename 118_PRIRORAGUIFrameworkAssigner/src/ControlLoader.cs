/*
 * Defers loading an assigner control until a WPF element has loaded: assigning Element subscribes
 * to its Loaded event, and the handler runs the load once and then detaches the element. The load
 * reads the element's DataContext as an AssignerControlViewModel, its CtrlName attached value and
 * its assigner scope, then asks the view model to configure and load the named control. Each
 * failed check is traced as an error and ends the load.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using PRIRORA.UIFramework.Assigner;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.GUIFramework.Assigner
{
	public class ControlLoader : DependencyObject 
	{
// ReSharper disable InconsistentNaming
		private static readonly SeverityTraceSource s_trace = SeverityTraceSource.RebuildNode<ControlLoader>(true);
// ReSharper restore InconsistentNaming

		public static readonly DependencyProperty CtrlNameProperty = DependencyProperty.RegisterAttached(
			"CtrlName", typeof(string), typeof(ControlLoader), new PropertyMetadata(string.Empty));

		private FrameworkElement childHandler;
		public FrameworkElement Element
		{
			get
			{
				return this.childHandler;
			}
			set
			{
				this.childHandler = value;
				// Assigning null subscribes nothing and leaves any earlier element's handler in
				// place.
				if (this.childHandler != null)
				{
					this.childHandler.Loaded += this.Element_Loaded;
				}
			}
		}

		public ControlLoader()
		{
		}

		public static void SetCtrlName(DependencyObject element, string value)
		{
			element.SetValue(CtrlNameProperty, value);
		}

		public static string GetCtrlName(DependencyObject element)
		{
			return (string)element.GetValue(CtrlNameProperty);
		}

		private void Element_Loaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Unsubscribing before LoadControl makes the load run at most once per assignment,
			// even when the element is unloaded and loaded again.
			this.Element.Loaded -= this.Element_Loaded;
			this.LoadControl();
			// Cleared after LoadControl, which still reads Element.
			this.Element = null;
		}

		private void LoadControl()
		{
			// Design mode is read from this loader, not from the element.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return; // in the designer, just accept anything
			}

			var dataBound = this.Element;			
			var dataContext = dataBound.DataContext;
			if (dataContext == null)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Element {0} has null DataContext", dataBound);				
				return;
			}

			var vm = dataContext as AssignerControlViewModel;
			if (vm == null)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Object at DataContext of attached element {0} is not {1}, but {2}", 
					dataBound, typeof(AssignerControlViewModel), dataContext.GetType());				
				return;
			}

			var controlName = GetCtrlName(dataBound);
			// Only an explicitly set null reaches this branch; an empty default passes through.
			if (controlName == null)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Element has null attached CtrlName");			
				return;
			}

			var scope = Scope.GetAssignerScope(dataBound);
			// A false result is only traced, and the load is not retried.
			if (!vm.ConfigureAndLoadAssignerControl(scope, controlName))
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "VM failed to be configured and get loaded");			
			}		
		}	
	}
}
