/*
 * Gives a partial WPF panel class its constructor, which does nothing but load the panel's markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
// ReSharper disable once RedundantUsingDirective

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
    public partial class DynamicEQPanel
    {
        public DynamicEQPanel()
        {
            // Builds the element tree from the markup; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
