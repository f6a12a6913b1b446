using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
	/// <summary>
	/// A Framework element wrapper containing a Channel Bar Mask that can fill the channel strip fader
	/// 	area with the specified colour.
	/// </summary>
    public class BarMaskWrapper : FrameworkElementWrapper
	{
		public BarMaskWrapper()
		{}

		/// <summary>
		/// The Channel Bar Mask
		/// </summary>
		public ChannelBarMask Mask { get; private set; }

		/// <summary>
		/// The mask starts at 1 by 1; its real size is expected to come from the wrapper's layout.
		/// </summary>
		protected override System.Windows.Media.Visual CreateVisual()
		{
		    Mask = new ChannelBarMask {Width = 1, Height = 1};
		    return Mask;
		}
	}
}
