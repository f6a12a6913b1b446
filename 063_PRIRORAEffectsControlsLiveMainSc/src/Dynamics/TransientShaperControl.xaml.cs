/*
 * Loads the XAML for the transient shaper view and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes.Enums;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for TransientShaperControl.xaml
	/// </summary>
	public partial class TransientShaperControl
	{
		public TransientShaperControl()
		{
			InitializeComponent();
		}
	}
}
