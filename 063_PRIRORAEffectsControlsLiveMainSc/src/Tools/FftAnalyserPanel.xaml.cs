/*
 * Gives a second partial WPF panel class a constructor whose only work is loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
// ReSharper disable once RedundantUsingDirective

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
    public partial class FftAnalyserPanel
    {
        public FftAnalyserPanel()
        {
            // Anything added to this constructor that touches named elements must come after this
            // call.
            InitializeComponent();
        }
    }
}
