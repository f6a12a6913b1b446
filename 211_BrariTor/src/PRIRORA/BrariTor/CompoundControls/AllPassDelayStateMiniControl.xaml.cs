/*
 * Code-behind for a user control labelled for the all-pass/delay module; all it does is load its
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ElementSettings;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BrariTor.CompoundControls
{
    public partial class AllPassDelayStateMiniControl : UserControl
    {
        /// <summary>
        /// Constructor for AllPass/Delay module
        /// </summary>
        public AllPassDelayStateMiniControl()
        {
            InitializeComponent();
        }
    }
}
