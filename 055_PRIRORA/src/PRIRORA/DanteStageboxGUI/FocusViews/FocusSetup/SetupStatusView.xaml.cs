/*
 * Shows setup status for the device held in DataContext and exposes read-only and bindable flags
 * for the XAML: whether its channels report attentions, whether its serial connection's required
 * licence is held, and whether the allowed-devices list feature is licensed. The flags are
 * recomputed whenever DataContext changes and, through the handler hooked up in the constructor,
 * whenever the system licence viewer reports a value change. That handler marshals onto the view's
 * dispatcher because the dependency properties must be set on the UI thread.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
  /// <summary>
  /// Interaction logic for SetupStatusView.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
  public partial class SetupStatusView : UserControl
  {
    #region Dependency Properties

    public static readonly DependencyProperty CanModifyDeviceProperty = DependencyProperty.Register("CanModifyDevice", typeof(bool), typeof(SetupStatusView), new PropertyMetadata(true));
    /// <summary>
    /// Registered read-only, so only this view can set the value through the key; bindings can only
    /// read it.
    /// </summary>
    public static readonly DependencyPropertyKey HasChannelAttentionsPropertyKey = DependencyProperty.RegisterReadOnly("HasChannelAttentions", typeof(bool), typeof(SetupStatusView), new PropertyMetadata(false));
    public static readonly DependencyPropertyKey IsSerialControlLicencedPropertyKey = DependencyProperty.RegisterReadOnly("IsSerialControlLicensed", typeof(bool), typeof(SetupStatusView), new PropertyMetadata(false));
    public static readonly DependencyProperty IsAllowedListLicensedProperty = DependencyProperty.Register("IsAllowedListLicensed", typeof(bool), typeof(SetupStatusView), new PropertyMetadata(false));

    public bool CanModifyDevice
    {
      get => (bool)GetValue(CanModifyDeviceProperty); set => SetValue(CanModifyDeviceProperty, value);
    }

    public bool HasChannelAttentions
    {
      get => (bool)GetValue(HasChannelAttentionsPropertyKey.DependencyProperty); private set => SetValue(HasChannelAttentionsPropertyKey, value);
    }

    public bool IsSerialControlLicensed
    {
      get => (bool)GetValue(IsSerialControlLicencedPropertyKey.DependencyProperty); private set => SetValue(IsSerialControlLicencedPropertyKey, value);
    }

    public bool IsAllowedListLicensed
    {
      get => (bool)GetValue(IsAllowedListLicensedProperty); set => SetValue(IsAllowedListLicensedProperty, value);
    }

    #endregion

    #region Constructor 

    public SetupStatusView()
    {
      InitializeComponent();
        // For Connecting SettingsViewer events
      SubscribeToLicenceChanges();
    }

    #endregion

    #region Methods

    /// <summary>
    /// A device that has no serial connection, or whose connection requires the None licence,
    /// counts as licensed; with a required licence and no licence viewer, the result is false.
    /// </summary>
    private void UpdateLicensedFeatures()
    {

      var settingsViewer = SystemSettingsViewer.TheSettingsViewer.LicenceViewer;
      if (DataContext is IHasSerialConnection hasSerialConnection && hasSerialConnection.RequiredLicenceForConnection != LicenceManagerArgs.LicenceFeatures.LicensedFeature.None)
      {
        IsSerialControlLicensed = (settingsViewer != null) && settingsViewer.GetLicensedFeatures().IsFeatureLicensed(hasSerialConnection.RequiredLicenceForConnection);
      }
      else
      {
        IsSerialControlLicensed = true;
      }

        // This is false whenever no licence viewer exists, regardless of the data context.
        IsAllowedListLicensed = (settingsViewer != null) && settingsViewer.GetLicensedFeatures().IsFeatureLicensed(LicenceManagerArgs.LicenceFeatures.LicensedFeature.AllowedDevicesList);
    }

    /// <summary>
    /// If no licence viewer exists at construction time, nothing is subscribed, and the flags then
    /// change only when DataContext changes.
    /// </summary>
    private void SubscribeToLicenceChanges()
    {
      var settingsViewer = SystemSettingsViewer.TheSettingsViewer.LicenceViewer;
      if (settingsViewer != null)
      {
        settingsViewer.ValueChanged += (sender, args) =>
        {
          // ValueChanged may be raised off the UI thread, so the update runs through Invoke, which
          // blocks until it finishes on the dispatcher.
          Dispatcher?.Invoke(UpdateLicensedFeatures);
        };
      }
    }

    #endregion

    #region Event Handlers

    private void SetupStatusView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The result is true only when the new context implements IHasChannels and its Channels
      // object also implements IHasChannelAttentions; a null or other context gives false.
      HasChannelAttentions = e.NewValue is IHasChannels && (e.NewValue as IHasChannels).Channels is IHasChannelAttentions;
      UpdateLicensedFeatures();
    }

    #endregion
  }
}
