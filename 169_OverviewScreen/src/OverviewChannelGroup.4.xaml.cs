/*
 * User control that only loads its XAML-defined layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace OverviewScreen
{
    public partial class ContextFactoryGroupAttribute : UserControl
    {
        public ContextFactoryGroupAttribute()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
