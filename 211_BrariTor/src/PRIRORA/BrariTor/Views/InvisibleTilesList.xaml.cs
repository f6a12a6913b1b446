/*
 * Gives an invisible assigner control that mirrors the Tiles list of its own TileListViewModel
 * through a two-way bound TilesList property. Whenever that property gets a new list object, it
 * raises the bubbling TilesListChanged routed event with itself as source. Changes made inside the
 * same list do not trigger the event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.BrariTor.Views
{
    public class InvisibleTilesList : AssignerControlView
    {        
        /// <summary>
        /// Default and only constructor
        /// </summary>
        public InvisibleTilesList()
        {
            // The control creates its own view model, which the bindings below depend on.
            DataContext = new TileListViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetTwoWayBinding(TilesListProperty, "Tiles");
        }
     
        public static readonly DependencyProperty TilesListProperty =
            DependencyProperty.Register("TilesList", typeof(List<Tuple<int, string>>), typeof(InvisibleTilesList), new UIPropertyMetadata(TilesListPropertyChanged));

        public static readonly RoutedEvent TilesListChangedEvent = EventManager.RegisterRoutedEvent(
            "TilesListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleTilesList));

        private static void TilesListPropertyChanged(DependencyObject source,
                                               DependencyPropertyChangedEventArgs e)
        {
            ((InvisibleTilesList)source).CopyMethod();            
        }

        public List<Tuple<int,string>> TilesList
        {
            get { return (List<Tuple<int, string>>)GetValue(TilesListProperty); }
            set { SetValue(TilesListProperty, value); }
        }

        public event RoutedEventHandler TilesListChanged
        {
            add { AddHandler(TilesListChangedEvent, value); }
            remove { RemoveHandler(TilesListChangedEvent, value); }
        }

        /// <summary>
        /// This only raises the event and copies nothing.
        /// </summary>
        private void CopyMethod()
        {
            var args = new RoutedEventArgs(TilesListChangedEvent);
            args.Source = this;
            RaiseEvent(args);
        }
    }
}
