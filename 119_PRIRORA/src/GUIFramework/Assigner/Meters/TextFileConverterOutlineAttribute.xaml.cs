using System.Windows;
using System.Windows.Media;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters;

/// <summary>
/// Interaction logic for the overview compressor meter bar.
/// </summary>
partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
{
	/// <summary>
	/// Constructor
	/// </summary>
	public OverviewCompressorMeterBar()
	{
		this.InitializeComponent();
		// The control registers itself as the receiver of meter bar updates, so level changes
		// arrive through UpdateMeterBarLevel.
		this.AddBarMaskHandler(this);
	}

	/// <summary>
	/// Dependency property for ZoomMode property.
	/// </summary>
	public static readonly DependencyProperty ZoomModeProperty =
		DependencyProperty.Register("ZoomMode", typeof(bool), typeof(OverviewCompressorMeterBar),
			new PropertyMetadata(false));
	/// <summary>
	/// Gets or sets whether the meter is shown in zoom mode. Default is false.
	/// </summary>
	public bool ZoomMode
	{
		get { return (bool)GetValue(ZoomModeProperty); }
		set { SetValue(ZoomModeProperty, value); }
	}

	#region IHandlesMeterBarUpdates functions
	/// <summary>
	/// Called visually update meter bar level.
	/// </summary>
	/// <param name="newlevel">New meter bar level to display. Valid range is 0.0-1.0.</param>
	public void UpdateMeterBarLevel(double newlevel)
	{
		// The assignment is queued on the control's dispatcher, so this call returns immediately
		// and can be made from any thread. The level is expected to be in the range 0.0 to 1.0.
		Dispatcher.BeginInvoke(new System.Action(() => { this.PlotMaskLength = newlevel; }));
	}

	/// <summary>
	/// Called to visually update meter bar dimensions and colors.
	/// </summary>
	/// <param name="width">New width in pixels of meter bar.</param>
	/// <param name="height">New height in pixels of meter bar.</param>
	public void UpdateMeterBarDimensions(double width, double height)
	{
	}

	/// <summary>
	/// Called when meter bar mask drawing direction changes.
	/// </summary>
	/// <param name="direction">New draw direction</param>
	public void UpdateDrawDirection(MaskDrawDirection direction)
	{
	}

	/// <summary>
	/// Called to visually update meter bar mask brush.
	/// </summary>
	/// <param name="newBrush">The new color to use when drawing the selected meter.</param>
	public void UpdateBarMaskBrush(Brush newBrush)
	{
	}

	/// <summary>
	/// Called to visually update meter bar background brush.
	/// </summary>
	/// <param name="newBrush">The new brush to use when drawing the background of the meter bar.</param>
	public void UpdateBarBgndBrush(Brush newBrush)
	{
	}
	#endregion
}
