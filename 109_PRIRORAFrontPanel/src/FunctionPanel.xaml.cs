/*
 * Code-behind for a panel that pairs a function name label with an encoder knob. Encoder presses
 * drive the knob press buttons and send touch on/off through the knob's view model. The panel's
 * title colour is recomputed whenever the label's main colour or the encoder LED colour changes.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel
{
  internal partial class FunctionPanel
  {
    /// <summary>
    /// Stays NotSet until the first colour change event arrives.
    /// </summary>
    public static readonly DependencyProperty TitleColourProperty = DependencyProperty.Register("TitleColour", typeof (LedColourType), typeof (FunctionPanel), new FrameworkPropertyMetadata(LedColourType.NotSet));

    public LedColourType TitleColour
    {
      get { return (LedColourType) GetValue(TitleColourProperty); }
      set { SetValue(TitleColourProperty, value); }
    }
    
    public FunctionPanel()
    {
      InitializeComponent();
      // The label only triggers colour updates if its data context is already a
      // LabelDisplayViewModel when the panel is constructed.
      var model = m_functionName.DataContext as UIFramework.Assigner.LabelDisplayViewModel;
      if (model != null)
      {
        model.MainColourChanged += FunctionName_OnMainColourChanged;
      }
    }

    private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
    {
      m_KnobSwitchButton.Press();
    }

    private void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
    {
      var viewModel = m_functionKnob.ViewModel;

      // A press calls PrePress before Press, while a release only calls Release; touch messages
      // are skipped when the knob has no view model.
      if (e.PressState)
      {
        m_KnobPressButton.PrePress();
        m_KnobPressButton.Press();
        if (viewModel != null)
        {
          viewModel.SendTouchOn();
        }
      }
      else
      {
        m_KnobPressButton.Release();
        if (viewModel != null)
        {
          viewModel.SendTouchOff();
        }
      }
    }

    private void OnEncoderLedColourChanged(object sender, RoutedEventArgs e)
    {
      UpdateTitleColour();
    }

    void FunctionName_OnMainColourChanged(object sender, System.EventArgs eventArgs)
    {
      UpdateTitleColour();
    }

    void UpdateTitleColour()
    {
      // The label's colour wins, and the knob's is used only while the label's is NotSet: label
      // Red with knob Green gives Red, and label NotSet gives Green.
      TitleColour = m_functionName.MainColour != LedColourType.NotSet ?
        m_functionName.MainColour :
        m_functionKnob.ViewModel.MainColour;
    }

  }
}
