/*
 * Draws a red border around an element and makes it blink. Once the adorner is loaded, its opacity
 * animates from 1 to 0 and back, forever.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VirtualKeyboard
{
    internal class AnimAdorner : Adorner
    {
        private readonly Pen borderPen = new Pen(new SolidColorBrush(Colors.Red), 2);

        public AnimAdorner(UIElement adornedElement) : base(adornedElement)
        {
            Loaded += AnimAdorner_Loaded;
        }

        private void AnimAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            // With AutoReverse, one full blink takes two seconds: one second to fade out and one
            // to fade back in.
            DoubleAnimation opacityAnimation = new DoubleAnimation(){From = 1, To = 0, Duration = new Duration(TimeSpan.FromSeconds(1)), AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever};
            Storyboard storyboard = new Storyboard{Children = {opacityAnimation}};
            Storyboard.SetTarget(storyboard, this);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
            // Passing this as the containing object lets the storyboard run on the adorner itself.
            storyboard.Begin(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The rectangle starts at 0,0, which is the adorned element's top-left corner, and
            // takes that element's rendered size.
            Rect bounds = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(null, borderPen, bounds);
            // With hit testing off, mouse input passes through the border to the element
            // underneath.
            IsHitTestVisible = false;
        }
    }
}
