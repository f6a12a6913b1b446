/*
 * Compressor meter bar that registers itself as a bar mask handler and applies level updates by
 * setting PlotMaskLength; its dimension, direction and brush callbacks have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
   /// <summary>
   ///    Compressor meter bar for the overview.
   /// </summary>
   internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
   {
      public OverviewCompressorMeterBar()
      {
         InitializeComponent();
         AddBarMaskHandler(this);
      }






      /// <summary>
      ///    ZoomMode Dependency Property
      /// </summary>
      public static readonly DependencyProperty ZoomModeProperty =
          DependencyProperty.Register("ZoomMode", typeof(bool), typeof(OverviewCompressorMeterBar),
                  new PropertyMetadata(false));

      public bool ZoomMode
      {
         get { return (bool)GetValue(ZoomModeProperty); }
         set { SetValue(ZoomModeProperty, value); }
      }





      public void UpdateMeterBarLevel(double newlevel)
      {
         // BeginInvoke queues the assignment on the control's dispatcher, so the method can be
         // called from any thread and returns before the level is applied.
         Dispatcher.BeginInvoke(delegate ()
         {
            PlotMaskLength = newlevel;
         }
         );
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
