/*
 * Shows one store or recall filter cell whose ActiveStatus and ActiveShadow follow either the
 * StoreStatus and StoreShadowed paths or the RecallStatus and RecallShadowed paths of its
 * DataContext, depending on FilterType, and whose ActiveBrush is blue for Store and purple
 * otherwise. OnFilterTypeChanged does this rewiring. It runs once from the constructor and again
 * from the FilterType change callback, so the bindings always match the current filter type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    public class StoreRecallFilterCell : Control
    {
        public StoreRecallFilterCell()
        {
            // A property-changed callback does not fire for a default value, so this call sets up
            // the Store bindings before FilterType is ever assigned.
            OnFilterTypeChanged();
        }

        public static readonly DependencyProperty FilterTypeProperty =
            DependencyProperty.Register("FilterType", typeof (AutomationStoreRecallFilterViewModelBase.FilterType),
                typeof (StoreRecallFilterCell), new PropertyMetadata(AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                    (o, a) => { ((StoreRecallFilterCell) o).OnFilterTypeChanged(); }));

        public static readonly DependencyProperty ActiveStatusProperty =
            DependencyProperty.Register("ActiveStatus", typeof (AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData.Status),
                typeof(StoreRecallFilterCell), new PropertyMetadata(AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData.Status.Disabled));

        public static readonly DependencyProperty ActiveShadowProperty =
            DependencyProperty.Register("ActiveShadow", typeof (bool),
                typeof (StoreRecallFilterCell), new PropertyMetadata(false));

        public static readonly DependencyProperty ActiveBrushProperty =
            DependencyProperty.Register("ActiveBrush", typeof (Brush),
                typeof (StoreRecallFilterCell), new PropertyMetadata(null));


        void OnFilterTypeChanged()
        {
            // These bindings have no explicit source, so they resolve against whatever DataContext
            // the cell inherits; setting a new binding replaces the previous one on the same
            // property. Any FilterType other than Store selects the Recall paths.
            BindingOperations.SetBinding(this, ActiveStatusProperty,
                new Binding(FilterType == AutomationStoreRecallFilterViewModelBase.FilterType.Store ? "StoreStatus" : "RecallStatus"));
            BindingOperations.SetBinding(this, ActiveShadowProperty,
                new Binding(FilterType == AutomationStoreRecallFilterViewModelBase.FilterType.Store ? "StoreShadowed" : "RecallShadowed"));
            // ActiveBrush is assigned locally rather than bound, so it changes only when
            // FilterType changes.
            ActiveBrush = FilterType == AutomationStoreRecallFilterViewModelBase.FilterType.Store ? Brushes.Blue : Brushes.Purple;
        }

        public AutomationStoreRecallFilterViewModelBase.FilterType FilterType
        {
            get { return (AutomationStoreRecallFilterViewModelBase.FilterType) GetValue(FilterTypeProperty); }
            set { SetValue(FilterTypeProperty, value); }
        }

        public AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData.Status ActiveStatus
        {
            get { return (AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData.Status) GetValue(ActiveStatusProperty); }
            // The private setter only limits the CLR wrapper; the value normally comes from the
            // binding set in OnFilterTypeChanged.
            private set { SetValue(ActiveStatusProperty, value); }
        }

        public bool ActiveShadow
        {
            get { return (bool) GetValue(ActiveShadowProperty); }
            set { SetValue(ActiveShadowProperty, value); }
        }

        public Brush ActiveBrush
        {
            get { return (Brush) GetValue(ActiveBrushProperty); }
            private set { SetValue(ActiveBrushProperty, value); }
        }
    }
}
