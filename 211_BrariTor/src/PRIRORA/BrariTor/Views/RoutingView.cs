/*
 * Tags list controls with an attached integer index and forwards their selection changes to the
 * DomainLists of the SubjectRoutingViewModel held in DataContext. Each forward carries that index
 * along with the added and removed items, so the view model can tell which list changed.
 */
using System.Windows.Controls;
using System.Windows;
using PRIRORA.Utils;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.BrariTor.Views
{
	public class RoutingView : UserControl
	{
		#region DependancyProperties

		#region ListIndex

		/// <summary>
		/// The owner type is UIElement, and any element without the property set reads the default
		/// 0.
		/// </summary>
		public static readonly DependencyProperty ListIndexProperty =
			DependencyProperty.RegisterAttached(
				"ListIndex",
				typeof (int),
				typeof (UIElement),
			new PropertyMetadata(0));

		#endregion

		#endregion

		#region MemberDeclarations

		#endregion

		#region Constructors

		/// <summary>
		/// default constructor
		/// </summary>
		public RoutingView()           
		{
		}

		#endregion

		#region Properties

		protected SubjectRoutingViewModel SubjectRoutingViewModel
		{
			get
			{
				// Yields null when DataContext is not a SubjectRoutingViewModel.
				return DataContext as SubjectRoutingViewModel;
			}
		}

		#endregion

		#region PublicMethods

		public static int GetListIndex(FrameworkElement element)
		{
			return (int)element.GetValue(ListIndexProperty);
		}

		public static void SetListIndex(FrameworkElement element, int value)
		{
			element.SetValue(ListIndexProperty, value);
		}

		//------------------------------------------------------
		//
		//  Event Handlers
		//
		//------------------------------------------------------

		public void ListSelectionChanged(
			object sender,
			SelectionChangedEventArgs args)
		{
			// The index is read from the element that raised the event, so a nested selector
			// reports its own ListIndex.
			var listIndex = GetListIndex(args.OriginalSource as FrameworkElement);
			SubjectRoutingViewModel.DomainLists.RefreshSelections(listIndex,
				args.AddedItems,
				args.RemovedItems);
		}


		#endregion
	}
}
