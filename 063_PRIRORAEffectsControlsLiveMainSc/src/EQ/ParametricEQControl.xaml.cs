/*
 * Code-behind that forwards knob presses to the view model's selection commands and toggles
 * FftButton, unchecking it on clicks outside FftPanel and FftColor.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
	/// <summary>
	/// Interaction logic for ParametricEQControl.xaml
	/// </summary>
	public partial class ParametricEQControl 
	{
		public ParametricEQControl()
		{
			InitializeComponent();
		}

		private void Knob_OnPress(object sender, RoutedEventArgs e)
		{
			if (!(DataContext is EqControlViewModel cntx)) return;

			// Each knob maps to one selection command; any other sender does nothing.
			if (sender == Freq)
				cntx.SelectFreq.SendPress();
			else if (sender == Gain)
				cntx.SelectGain.SendPress();
			else if (sender == Q)
				cntx.SelectQ.SendPress();
		}

	    private void FftOverlaySettingsButton_OnPressed(object sender, RoutedEventArgs e)
	    {
	        FftButton.Checked = !FftButton.Checked;
	    }

	    private void ParametricEqControl_OnClick(object sender, RoutedEventArgs e)
	    {
	        // Touches are checked as well as the mouse, so taps inside FftPanel or FftColor leave
	        // the button checked.
	        if (!FftPanel.IsMouseOver &&
	            !FftColor.IsMouseOver &&
	            !FftPanel.AreAnyTouchesOver &&
	            !FftColor.AreAnyTouchesOver &&
	            FftButton.Checked)
	        {
	            FftButton.Checked = false;
	        }
	    }
    }
}
