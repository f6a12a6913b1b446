/*
 * Wraps an AssignedPathRegularsViewModel with a title and a flag telling whether either of its
 * mapped lists holds any entries. The constructor builds the inner view model with mapping and
 * sorting both off, so its mapped lists are its display lists as given. It also hooks one handler
 * to both of the inner view model's change events. That handler recomputes AnyRegulars, which
 * raises a property change only when the value flips. Loading into an assigner scope is passed
 * straight to the inner view model.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Severity;

namespace ChannelView.ViewModels.Live.Common
{
    public class AssignedPathRegularsWithTitleViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource(nameof(AssignedPathRegularsWithTitleViewModel));

        /// <param name="hasDryItems">true if this is a 'dry' property,
        /// this will be passed onto the contained AssignedPathRegularsViewModel,
        /// and detected in its LoadInScope()</param>
        public AssignedPathRegularsWithTitleViewModel(string title, bool hasDryItems)
        {
            Title = title;
            // With both flags false the inner view model never subscribes to path-map changes, so
            // updates arrive only when its item lists change.
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                channelView = new AssignedPathRegularsViewModel(hasDryItems, false, false)
            });
            // One delegate instance serves both events, because either list changing can alter the
            // combined result.
            EventHandler anyIntListsChanged = AnyIntListsChanged;
            (channelView).MappedItemsChanged += anyIntListsChanged;
            (channelView).MappedDryItemsChanged += anyIntListsChanged;
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public bool AnyRegulars
        {
            get
            {
                return anyRegulars;
            }
            set
            {
                if (anyRegulars != value)
                {
                    anyRegulars = value;
                    OnPropertyChanged(nameof(AnyRegulars));
                }
            }
        }

        public AssignedPathRegularsViewModel AssignedPathRegularViewModel { get { return channelView; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            AssignedPathRegularViewModel.LoadInScope(assignerScope);
        }

        private void AnyIntListsChanged(object sender, System.EventArgs e)
        {
            // The sum is zero only when both lists are empty; for example, 0 items and 2 dry items
            // gives true. Without dry items the dry list stays at its initial empty list.
            AnyRegulars = AssignedPathRegularViewModel.MappedItems.Count + AssignedPathRegularViewModel.MappedDryItems.Count != 0;
            
        }

        private string title;

        private bool anyRegulars;

        private readonly AssignedPathRegularsViewModel channelView;
    }
}
