/*
 * User control whose code only loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.BrariTor.Views;

namespace OverviewScreen
{
    public partial class WindowConverterGroupAttribute : UserControl
    {
        public WindowConverterGroupAttribute()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
