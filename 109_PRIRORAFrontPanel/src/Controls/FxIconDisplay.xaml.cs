/*
 * Shows an icon for the effect held by the view model supplied as DataContext, and keeps it
 * current as the effect's rack type changes. Each DataContext change outside the designer moves
 * the RackTypeChanged subscription from the previous view model to the new one and draws the icon
 * at once. The image comes from a shared bitmap cache, using a URI looked up per rack type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels;
using PRIRORA.GUIUtils.Images;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for FxIconDisplay.xaml
    /// </summary>
    public partial class FxIconDisplay : UserControl
    {
        /// <summary>
        /// Held so its RackTypeChanged handler can be detached when the DataContext changes.
        /// </summary>
        private InsertedEffectViewModel m_viewModel;

        public FxIconDisplay()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // A DataContext of any other type gives null, which detaches the old handler but
            // leaves the current icon as it was.
            SetViewModel(DataContext as InsertedEffectViewModel);
        }

        private void SetViewModel(InsertedEffectViewModel viewModel)
        {
            if (m_viewModel != null)
            {
                // Detaching first stops a view model that is no longer shown from redrawing this
                // icon.
                m_viewModel.EffectSettings.RackTypeChanged -= EffectSettingsViewModel_RackTypeChanged;
            }

            m_viewModel = viewModel;
            if (m_viewModel == null)
            {
                return;
            }

            m_viewModel.EffectSettings.RackTypeChanged += EffectSettingsViewModel_RackTypeChanged;

            // Draws the current type now rather than waiting for the next RackTypeChanged.
            RefreshEffectIcon(m_viewModel.EffectSettings.RackEffectType);
        }

        private void EffectSettingsViewModel_RackTypeChanged(RackEffect rackEffectType)
        {
            RefreshEffectIcon(rackEffectType);
        }

        private void RefreshEffectIcon(RackEffect rackEffectType)
        {
            // None and UnknownEffect clear the icon; every other type is fetched through the
            // cache.
            if (rackEffectType.RackType != EffectsRackType.None && rackEffectType.RackType != EffectsRackType.UnknownEffect)
            {
                EffectIcon.Source =
                     BitmapImageCache.Instance.GetImage(BitmapImageCache.ImageDataCacheKey.Effects,
                                                        GetImageUri(rackEffectType.RackType), true);
            }
            else
            {
                EffectIcon.Source = null;
            }
        }

        private static string GetImageUri(EffectsRackType rackType)
        {
            string uri;

            // A rack type missing from the dictionary gives an empty string, which is still passed
            // to the cache.
            if (!FxImageIcons.UriDictionary.TryGetValue(rackType, out uri))
                return string.Empty;

            return uri;
        }
    }
}
