/*
 * Code-behind for a plain user control whose only work is building its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.Views;
using PRIRORA.UIFramework.Core.Interaction;
using PRIRORA.UIFramework.Core.Models;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusInputChannel {
    public partial class FocusChannelInputParamView : UserControl {
        public FocusChannelInputParamView() {
            InitializeComponent();
        }
    }
}
