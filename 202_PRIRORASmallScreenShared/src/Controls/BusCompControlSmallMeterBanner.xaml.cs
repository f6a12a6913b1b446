/*
 * Builds the control by calling InitializeComponent, which loads the content defined in its XAML;
 * the constructor adds nothing else.
 */
using System.Windows;
using System.Windows.Media.Animation;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Enclosure;

namespace PRIRORA.SmallScreen.Shared.Controls
{

    public partial class BusCompControlSmallMeterBanner
    {
        public BusCompControlSmallMeterBanner()
        {
            InitializeComponent();
            
        }
    }
}
