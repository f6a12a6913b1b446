/*
 * Forwards mask level updates from the CompressorMeterBar base to its PlotMaskLength by
 * registering itself as its own bar mask handler; the dimension, direction and brush updates are
 * accepted and ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.GUIFramework.Assigner.Meters;


namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for DiskEventArgsDatabaseEditor.xaml
    /// </summary>
    internal partial class DiskEventArgsDatabaseEditor : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public DiskEventArgsDatabaseEditor()
        {
            InitializeComponent();

            this.AddBarMaskHandler(this);

        }



        public void UpdateMeterBarLevel(double newlevel)
        {
            // BeginInvoke queues the assignment on the control's dispatcher without waiting, so
            // callers on any thread return at once.
            Dispatcher.BeginInvoke(new Action(() => { this.PlotMaskLength = newlevel; }));
        }

        public void UpdateMeterBarDimensions(double width, double height)
        {
        }



        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
        }

        public void UpdateBarMaskBrush(Brush newBrush)
        {
        }

        public void UpdateBarBgndBrush(Brush newBrush)
        {

        }
    }
}
