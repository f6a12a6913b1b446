/*
 * Gives an invisible assigner control that holds a feed-point list, a text value and a selected
 * feed point. All three are bound to its own RouteFeedListViewModel. The constructor creates that
 * view model as the data context, hides the control and binds the three dependency properties to
 * the view model. Whenever FeedPointList is given a new value, the control raises the bubbling
 * FeedPointListChanged routed event, so containing elements can react. Send forwards runtime
 * values straight to the view model.
 */
using System.Collections.Generic;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public class InvisibleFeedPointList : AssignerControlView
    {
        public InvisibleFeedPointList()
        {
            // The control creates and owns its view model, so a data context set from outside
            // replaces this one.
            DataContext = new RouteFeedListViewModel();

            MakeInvisible();

            // This runs before the bindings are set up, so it already changes the property from
            // null and raises FeedPointListChanged once during construction.
            FeedPointList = new List<BusFeedPoint>(); 

            SetDefaultAssignerControlViewModelBindings();
            // The three properties are bound by path name to the view model created above.
            SetTwoWayBinding(FeedPointListProperty, "RouteFeedListDisplayList");
            SetTwoWayBinding(FeedPointTextProperty, "RouteFeedPointText");
            SetTwoWayBinding(FeedPointProperty, "RouteFeedPoint");
        }
   
        /// <summary>
        /// Injects the list with the entire echoise 
        /// </summary>
        public static readonly DependencyProperty FeedPointListProperty =
            DependencyProperty.Register("FeedPointList", typeof(List<BusFeedPoint>), typeof(InvisibleFeedPointList), new UIPropertyMetadata(null, FeedPointListPropertyChanged));

        public static readonly DependencyProperty FeedPointTextProperty =
            DependencyProperty.Register("FeedPointText", typeof(string), typeof(InvisibleFeedPointList));

        // Using a DependencyProperty as the backing store for FeedPoint.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedPointProperty =
            DependencyProperty.Register("FeedPoint", typeof(BusFeedPoint), typeof(InvisibleFeedPointList));
        
        /// <summary>
        /// Bubble routing lets ancestor elements handle the change without a direct reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent FeedPointListChangedEvent = EventManager.RegisterRoutedEvent(
            "FeedPointListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleFeedPointList));


       /// <summary>
       /// Returns a list of output feedpoints
       /// </summary>
        public List<BusFeedPoint> FeedPointList
        {
            get { return (List<BusFeedPoint>)GetValue(FeedPointListProperty); }
            set { SetValue(FeedPointListProperty, value); }
        }

        public string FeedPointText
        {
            get { return (string)GetValue(FeedPointTextProperty); }
            set { SetValue(FeedPointTextProperty, value); }
        }

        /// <summary>
        /// Control to use to find feedpoints
        /// </summary>
        public BusFeedPoint FeedPoint
        {
            get { return (BusFeedPoint)GetValue(FeedPointProperty); }
            set { SetValue(FeedPointProperty, value); }
        }

        public event RoutedEventHandler FeedPointListChanged
        {
            add { AddHandler(FeedPointListChangedEvent, value); }
            remove { RemoveHandler(FeedPointListChangedEvent, value); }
        }

        /// <summary>
        /// Method used to send different values to the control in run-time
        /// </summary>
        /// <param name="value"></param>
        public void Send(object value)
        {
            // This throws if the data context no longer resolves to a RouteFeedListViewModel.
            ViewModel<RouteFeedListViewModel>()
                  .Send(value);
        }

        private static void FeedPointListPropertyChanged(DependencyObject source,
                                                   DependencyPropertyChangedEventArgs e)
        {

            ((InvisibleFeedPointList)source).UpdatePath();
        }

        private void UpdatePath()
        {
            var args = new RoutedEventArgs(FeedPointListChangedEvent);
            // The source is set to this control so that handlers higher in the tree can tell which
            // list raised the event.
            args.Source = this;
            RaiseEvent(args);
        }
    }
}
